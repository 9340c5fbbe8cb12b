/*
 * Command that passes its parameter to ScannerViewModel.ToggleOpenCloseFolder as an SElement; a
 * parameter of any other type arrives there as null through the as cast.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class ToggleOpenCloseFolderCommand : BaseCommand
    {
        private readonly ScannerViewModel viewModel;

        public ToggleOpenCloseFolderCommand(ScannerViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.ToggleOpenCloseFolder(parameter as SElement);
        }
    }
}
