/*
 * Command that calls ScannerViewModel.ToggleUnScannedSpace; it is enabled only while
 * CanToggleUnScannedSpace returns true, which WPF asks again each time CommandManager suggests a
 * requery of commands.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class ToggleUnScannedSpaceCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ToggleUnScannedSpaceCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.CanToggleUnScannedSpace();
        }

        public override void Execute(object parameter)
        {
            viewModel.ToggleUnScannedSpace();
        }
    }
}
