/*
 * Command that calls ScannerViewModel.ToggleFreeSpace; it is enabled only while CanToggleFreeSpace
 * returns true, which WPF checks again whenever CommandManager suggests a requery.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class ToggleFreeSpaceCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ToggleFreeSpaceCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.CanToggleFreeSpace();
        }

        public override void Execute(object parameter)
        {
            viewModel.ToggleFreeSpace();
        }
    }
}
