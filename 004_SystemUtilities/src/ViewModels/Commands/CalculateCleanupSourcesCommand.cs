/*
 * Command that runs FileCleanupViewModel.CalculateCleanupSources and ignores its parameter; it is
 * never disabled, because BaseCommand's CanExecute always returns true.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class CalculateCleanupSourcesCommand : BaseCommand
    {
        private readonly FileCleanupViewModel viewModel;

        public CalculateCleanupSourcesCommand(FileCleanupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.CalculateCleanupSources();
        }
    }
}
