/*
 * Command that toggles the CleanupSource given as its parameter in FileCleanupViewModel; a
 * parameter of another type reaches ToggleCleanupSource as null through the as cast.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class ToggleCleanupSourceCommand : BaseCommand
    {
        private readonly FileCleanupViewModel viewModel;

        public ToggleCleanupSourceCommand(FileCleanupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.ToggleCleanupSource(parameter as CleanupSource);
        }
    }
}
