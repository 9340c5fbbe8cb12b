/*
 * Command that passes its parameter to StartupViewModel.DeleteStartupProgram as a StartupProgram;
 * a parameter of any other type arrives there as null through the as cast.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class DeleteStartupProgramCommand : BaseCommand
    {
        private readonly StartupViewModel viewModel;

        public DeleteStartupProgramCommand(StartupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.DeleteStartupProgram(parameter as StartupProgram);
        }
    }
}
