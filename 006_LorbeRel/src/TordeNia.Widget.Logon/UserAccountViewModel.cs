/*
 * Wraps one IUserAccount for display in the account view, exposing its name, practice and
 * current-user flag, and turns the view's actions into commands. Log-out and remove publish events
 * through the injected event aggregator, with this view model as the source. The ellipsis command
 * only sets a flag the view can bind to in order to open its menu. All three commands can always
 * execute.
 */
using System.Windows.Input;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Logon.Events;
using TordeNia.Widget.Launcher;

namespace TordeNia.Widget.Logon
{
    /// <summary>
    ///     UserAccountViewModel provides the ViewModel layer of the UserAccountView
    /// </summary>
    public class UserAccountViewModel : ViewModelBase
    {
        private IUserAccount _userAccount;
        private bool _isEllipsisButtonContextMenuOpen;
        private bool _isActiveAccountSeparatorVisible;
        private readonly IEventAggregator _eventAggregator;

        public UserAccountViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            RemoveAccountCommand = new RelayCommand(ExecuteRemoveAccountCommand, CanExecuteRemoveAccountCommand);
            LogOutCommand = new RelayCommand(ExecuteLogOutCommand, CanExecuteLogOutCommand);
            EllipsisButtonClickCommand = new RelayCommand(ExecuteEllipsisButtonClickCommand, CanExecuteEllipsisButtonClickCommand);
        }


        public IUserAccount UserAccount
        {
            get { return _userAccount; }
            set { SetProperty(ref _userAccount, value); }
        }

        /// <summary>
        /// These read straight through _userAccount, so they throw a NullReferenceException if
        /// UserAccount has not been set yet.
        /// </summary>
        public string FullName => _userAccount.FullName;

        public string PracticeId => _userAccount.PracticeId;

        public string PracticeName => _userAccount.PracticeName;

        public bool IsActiveUser => _userAccount.IsCurrent;

        public bool IsActiveAccountSeparatorVisible
        {
            get { return _isActiveAccountSeparatorVisible; }
            set { SetProperty(ref _isActiveAccountSeparatorVisible, value); }
        }

        public bool IsEllipsisButtonContextMenuOpen
        {
            get { return _isEllipsisButtonContextMenuOpen; }
            set { SetProperty(ref _isEllipsisButtonContextMenuOpen, value); }
        }

        public ICommand RemoveAccountCommand { get; }
        public ICommand LogOutCommand { get; }
        public ICommand EllipsisButtonClickCommand { get; }

        private bool CanExecuteEllipsisButtonClickCommand(object arg)
        {
            return true;
        }
        private void ExecuteEllipsisButtonClickCommand(object obj)
        {
            // This only sets the flag to true; nothing in this class resets it to false.
            IsEllipsisButtonContextMenuOpen = true;
        }

        
        private bool CanExecuteLogOutCommand(object arg)
        {
            return true;
        }
        private void ExecuteLogOutCommand(object obj)
        {
            // WidgetClosedEvent is published before LogOutEvent, so subscribers receive the widget
            // close first, both with this view model as the source.
            _eventAggregator.Publish(new WidgetClosedEvent(this));
            _eventAggregator.Publish(new LogOutEvent(this));
        }

        private bool CanExecuteRemoveAccountCommand(object arg)
        {
            return true;
        }
        private void ExecuteRemoveAccountCommand(object obj)
        {
            // This only requests removal; subscribers to RemoveAccountEvent decide what happens,
            // using this view model as the source.
            _eventAggregator.Publish(new RemoveAccountEvent(this));
        }
    }
}
