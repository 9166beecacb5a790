/*
 * Backs a yes/no prompt with two commands, each of which marks its own flag busy on the UI
 * dispatcher and then raises Confirmed or Canceled. Both commands share one availability rule, so
 * after either one runs, neither can run again until ResetConfirm clears both flags.
 */
using System;
using System.Windows.Input;
using TordeNia.Widget.Commands.Application;

namespace TordeNia.Widget.Common.ViewModels
{
    public abstract class YesNoViewModelBase : ViewModelBase, IYesNoViewModel
    {
        #region Constructor(s)
        public YesNoViewModelBase()
        {
            ConfirmCommand = new RelayCommand(ExecuteConfirm, CanExecuteConfirm);
            CancelCommand = new RelayCommand(ExecuteCancel, CanExecuteCancel);
        }
        #endregion

        #region Implementation(s) - IYesNoViewModel
        public bool IsExecutingConfirm { get; set; }
        public bool IsExecutingCancel { get; set; }
        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }
        public event EventHandler Confirmed;
        public event EventHandler Canceled;
        #endregion

        #region Implementation(s) - Command
        private bool CanExecuteConfirm(object obj)
        {
            // True only when neither flag is set. CanExecuteCancel uses the same test, so starting
            // one action also blocks the other.
            return !IsExecutingConfirm ? IsExecutingCancel == false : false;
        }

        private bool CanExecuteCancel(object obj)
        {
            return !IsExecutingConfirm ? IsExecutingCancel == false : false;
        }
        private void ExecuteConfirm(object obj)
        {
            // Invoke runs synchronously, so the flag and its change notice are in place before
            // Confirmed is raised below.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                IsExecutingConfirm = true;
                OnPropertyChanged(nameof(IsExecutingConfirm));
            });

            Confirmed?.Invoke(this, EventArgs.Empty);
        }

        private void ExecuteCancel(object obj)
        {
            // Cancel follows the same order as confirm: the flag is set on the dispatcher first,
            // then Canceled is raised.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                IsExecutingCancel = true;
                OnPropertyChanged(nameof(IsExecutingCancel));
            });

            Canceled?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Implementation(s) - Public
        /// <summary>
        /// Clears and notifies both flags, so a handler of either event can return the prompt to a
        /// usable state with one call.
        /// </summary>
        public void ResetConfirm ()
        {
            IsExecutingConfirm = false;
            IsExecutingCancel = false;
            OnPropertyChanged(nameof(IsExecutingConfirm));
            OnPropertyChanged(nameof(IsExecutingCancel));
        }
        #endregion
    }
}
