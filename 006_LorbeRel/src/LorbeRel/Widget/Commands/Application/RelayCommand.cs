/*
 * An ICommand that passes the command parameter to a stored action and predicate. The one-argument
 * constructor supplies a predicate that always returns true. Subscribers to CanExecuteChanged are
 * notified either by WPF's CommandManager requery or on demand through RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace TordeNia.Widget.Commands.Application
{
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _action;
        readonly Func<object, bool> _canExecute;
		#endregion // Fields


		#region Constructors
		public RelayCommand(Action<object> action, Func<object, bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Constructor with only action execute
        /// </summary>
        /// <param name="action">command to be executed</param>
        public RelayCommand(Action<object> action)
            :this(action, (o) => true)
        {
        }
		#endregion // Constructors

		#region ICommand Members

        /// <summary>
        /// CanExecuteChanged event
        /// </summary>
        private event EventHandler _canExecuteChanged;

        /// <summary>
        /// Each handler is added both to the private event, so RaiseCanExecuteChanged can notify it
        /// directly, and to CommandManager.RequerySuggested for WPF's own requery. Removal must
        /// undo both so no subscription is left behind.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        /// <summary>
        /// Execute an action
        /// </summary>
        /// <param name="parameter">generic object as parameter</param>
        public void Execute(object parameter)
        {
            _action(parameter);
        }

        /// <summary>
        /// able to raise can-execute-change
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // This reaches only the handlers registered through CanExecuteChanged, with this
            // command as sender. Requeries triggered by RequerySuggested happen independently of
            // this call.
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
