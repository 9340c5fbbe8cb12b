namespace SystemUtilities.Interfaces
{
    /// <summary>
    /// A page of the main window: what MainViewModel keeps in ViewModels and shows as CurrentViewModel.
    /// </summary>
    public interface IViewModel
    {
        string Name { get; }
    }
}
