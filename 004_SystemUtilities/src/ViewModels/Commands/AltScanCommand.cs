/*
 * Command that calls ScannerViewModel.AltScan and ignores its parameter; it is always enabled,
 * since BaseCommand's CanExecute returns true.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class AltScanCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public AltScanCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.AltScan();
        }
    }
}
