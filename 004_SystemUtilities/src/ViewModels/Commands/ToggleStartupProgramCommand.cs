/*
 * Command that passes the StartupProgram given as its parameter to
 * StartupViewModel.ToggleStartupProgram, which writes that program's current Enabled value into
 * its approval record.
 */
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels.Commands
{
    public class ToggleStartupProgramCommand : BaseCommand
    {
        private readonly StartupViewModel viewModel;

        public ToggleStartupProgramCommand(StartupViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.ToggleStartupProgram(parameter as StartupProgram);
        }
    }
}
