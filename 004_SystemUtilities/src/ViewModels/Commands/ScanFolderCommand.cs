/*
 * Command that asks ScannerViewModel to scan the folder given as its parameter, cast with as to
 * SElement, so other parameter types arrive as null.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class ScanFolderCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ScanFolderCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.ScanSpecificFolder(parameter as SElement);
        }
    }
}
