/*
 * A parameterless ICommand that runs a stored action, ignoring the command parameter. CanExecute
 * asks the stored predicate and reports false when none was given. Change notifications come only
 * from WPF's CommandManager.RequerySuggested, so requeries are global rather than raised by this
 * class.
 */
using System;
using System.Windows.Input;

namespace TordeNia.Widget.Commands.Application
{
    public class CommandHandler : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public CommandHandler(Action action, Func<bool> canExecute)
        {
            _execute = action;
            _canExecute =  canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke() ?? false;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
