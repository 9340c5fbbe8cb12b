/*
 * Command that passes its parameter to InstalledViewModel.Uninstall as an InstalledProgramm; a
 * parameter of any other type arrives there as null through the as cast.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class UninstallCommand : BaseCommand
    {
        private readonly InstalledViewModel viewModel;

        public UninstallCommand(InstalledViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.Uninstall(parameter as InstalledProgramm);
        }
    }
}
