using System;
using System.Windows.Input;

namespace SystemUtilities.ViewModels.Commands
{
    /// <summary>
    /// Shared ICommand plumbing: WPF asks CanExecute again whenever CommandManager suggests it.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);
    }
}
