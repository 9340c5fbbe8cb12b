namespace AutoUpdater
{
    /// <summary>
    /// Ударні події, які відбуваються в ході роботи логіки оновлення
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Стан проведення перевірки оновлень та її результат тут не враховується
        /// </summary>
        UpdateChecked,
        
        
        /// <summary>
        /// Raised when the update check finds an update; the check itself is reported separately by
        /// UpdateChecked.
        /// </summary>
        UpdateFound,
        
        
        UpdateNotFound,
        
        
        /// <summary>
        /// The update archive has been requested; UpdateZipReceived follows once it arrives.
        /// </summary>
        UpdateZipAsked,
        
        
        UpdateZipReceived,
        
        
        UpdateStart,
        
        
        UpdateSuccess,
        
        /// <summary>
        /// Помилка при оновленні
        /// </summary>
        UpdateFailed,
    }
}
