/*
 * Command that runs ScannerViewModel.ScanUserFolder and ignores its parameter; it is always
 * enabled, because BaseCommand's CanExecute returns true.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class ScanUserFolderCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ScanUserFolderCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.ScanUserFolder();
        }
    }
}
