/*
 * Command that deletes the cleanup sources selected in FileCleanupViewModel; it is enabled only
 * while AnyCleanupSourceSelected is true, which WPF asks again whenever CommandManager suggests a
 * requery.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class DeleteCleanupSourcesCommand : BaseCommand
    {
        private readonly FileCleanupViewModel viewModel;

        public DeleteCleanupSourcesCommand(FileCleanupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.AnyCleanupSourceSelected();
        }

        public override void Execute(object parameter)
        {
            viewModel.DeleteSelectedCleanupSources();
        }
    }
}
