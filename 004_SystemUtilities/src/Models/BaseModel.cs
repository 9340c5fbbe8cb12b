using System.ComponentModel;

namespace SystemUtilities.Models {
    /// <summary>
    /// Base class for all view models. Contains methods for event propagation
    /// </summary>
    public class BaseModel : INotifyPropertyChanged {
        /// <summary>
        /// Event for view changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method for propagating changes
        /// </summary>
        /// <param name="propertyName">name of the property that has changed</param>
        protected void OnPropertyChanged(string propertyName) {
            // The null check skips raising when no view is bound; the handler is read twice, so a
            // subscriber leaving between the check and the call is not guarded against.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Method to convert a file size in bytes to the most appropriate unit
        /// </summary>
        /// <param name="bytes">file size in bytes</param>
        /// <returns>file size in a unit</returns>
        protected string ConvertBytesToString(long bytes) {
            string[] sizeSuffixes = { "B", "KB", "MB", "GB" };
            double len = bytes;
            int unitIndex = 0;
            // Division stops at GB, so larger sizes stay in GB, e.g. 2 TB shows as "2048.00 GB".
            // Negative byte counts never divide and print as B.
            while (len >= 1024 && unitIndex < sizeSuffixes.Length - 1) {
                len /= 1024;
                unitIndex++;
            }
            // Always two decimals, e.g. 1536 bytes gives "1.50 KB"; the format follows the current
            // culture's decimal separator.
            return $"{len:F2} {sizeSuffixes[unitIndex]}";
        }
    }
}
