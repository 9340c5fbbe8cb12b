/*
 * Command that starts ScannerViewModel.Scan and ignores its parameter; BaseCommand's CanExecute
 * keeps it always enabled.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class ScanCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ScanCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.Scan();
        }
    }
}
