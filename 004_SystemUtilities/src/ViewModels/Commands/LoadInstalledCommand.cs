/*
 * Command that makes InstalledViewModel reload its installed programs and ignores its parameter;
 * BaseCommand keeps it always enabled.
 */
namespace SystemUtilities.ViewModels.Commands
{
    public class LoadInstalledCommand : BaseCommand
    {
        private readonly InstalledViewModel viewModel;

        public LoadInstalledCommand(InstalledViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.LoadInstalledPrograms();
        }
    }
}
