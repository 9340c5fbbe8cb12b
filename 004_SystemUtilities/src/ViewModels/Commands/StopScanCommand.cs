/*
 * Command that calls ScannerViewModel.StopScan and ignores its parameter; it is always enabled,
 * because BaseCommand's CanExecute returns true.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class StopScanCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public StopScanCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.StopScan();
        }
    }
}
