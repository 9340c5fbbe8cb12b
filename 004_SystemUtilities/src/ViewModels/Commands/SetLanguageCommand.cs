/*
 * Command that changes MainViewModel's language; its parameter is unboxed directly to
 * AvailableLanguages, so a null parameter throws instead of falling back to a default.
 */
using SystemUtilities.Enums;

namespace SystemUtilities.ViewModels.Commands
{
    public class SetLanguageCommand : BaseCommand
    {
        private readonly MainViewModel viewModel;

        public SetLanguageCommand(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.SetCurrentLanguage((AvailableLanguages)parameter);
        }
    }
}
