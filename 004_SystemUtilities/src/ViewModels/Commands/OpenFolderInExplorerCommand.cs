/*
 * Command that passes its parameter to ScannerViewModel.OpenFolderInExplorer as an SElement; any
 * other parameter becomes null through the as cast, and the command is always enabled.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class OpenFolderInExplorerCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public OpenFolderInExplorerCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.OpenFolderInExplorer(parameter as SElement);
        }
    }
}
