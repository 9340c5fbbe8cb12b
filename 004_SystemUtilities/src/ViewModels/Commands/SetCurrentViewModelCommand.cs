/*
 * Command that switches MainViewModel's shown page to the IViewModel given as its parameter,
 * passing null for any other type; it is enabled only while CanSetCurrentViewModel returns true,
 * which is asked again on each CommandManager requery.
 */
using SystemUtilities.Interfaces;

namespace SystemUtilities.ViewModels.Commands
{
    public class SetCurrentViewModelCommand : BaseCommand
    {
        private readonly MainViewModel viewModel;

        public SetCurrentViewModelCommand(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.CanSetCurrentViewModel();
        }

        public override void Execute(object parameter)
        {
            viewModel.SetCurrentViewModel(parameter as IViewModel);
        }
    }
}
