/*
 * View model for the logon window: it lists the saved user accounts, logs in to the one the user
 * picks, and handles log-in, log-out and remove-account events arriving through the event
 * aggregator. InitialiseUserAccountsAsync fills UserAccountViewModels from the repository, putting
 * the current account first, and HandleVisibilityOfControls derives the load-more, scrollbar and
 * separator flags from how many accounts there are. Picking an account goes through
 * SelectedAccountIndex, which may first show a modal pending-saves window, and then
 * LogInToSelectedAccountAsync. On success, and after log-in or log-out events, OnFinished
 * unsubscribes from all events and raises Finished on the dispatcher, so each instance finishes at
 * most once per subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Logon.Events;

namespace TordeNia.Widget.Logon
{
    public class LogInWindowViewModel : ViewModelBase, ILogInWindowViewModel
    {
        private ObservableCollection<UserAccountViewModel> _userAccountViewModels;
        private Visibility _isLoadMoreVisible;
        private ScrollBarVisibility _isScrollbarVisible;
        private IUserAccountRepository _userAccountRepository;
        private IEventAggregator _eventAggregator;
        private int _selectedAccountIndex;
        private Visibility _isActiveUserVisible;
        private Func<ILogInViewModel> _logInViewModelFactory;
        private ILogInViewModel _logInViewModel;
        private IDispatchProvider _dispatchProvider;
        private IUserAccountManager _accountManager;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;
        private string _helpUrl;
        private LogInMode _loginMode;
        private bool _isBackButtonVisible;
        private bool _isActiveUserSeperatorVisible;

        public LogInWindowViewModel(IUserAccountRepository userAccountRepository, IEventAggregator eventAggregator, Func<ILogInViewModel> logInViewModelFactory, IDispatchProvider dispatchProvider, ISettingsProvider settingsProvider, IUserAccountManager accountManager, IBuddyLoggerFactory buddyLoggerFactory, IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter)
        {
            _userAccountRepository = userAccountRepository;
            _userAccountViewModels = new ObservableCollection<UserAccountViewModel>();
            _eventAggregator = eventAggregator;
            _logInViewModelFactory = logInViewModelFactory;
            // The inner log-in view model is created once, here, and is kept for the life of this
            // instance; UserName and OwningWindow forward to it.
            _logInViewModel = _logInViewModelFactory();
            IsLoadMoreVisible = Visibility.Collapsed;
            IsScrollbarVisible = ScrollBarVisibility.Hidden;
            _selectedAccountIndex = 0;
            LoginMode = LogInMode.UsernameAndPassword;
            _dispatchProvider = dispatchProvider;
            _isActiveUserVisible = Visibility.Collapsed;
            _helpUrl = settingsProvider.LoginHelpUrl;
            _accountManager = accountManager;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;

            // The loader is async void and not awaited, so only its part before the first await
            // has run when the next line reads the collection; the loader's own
            // HandleVisibilityOfControls call updates the flags again once loading ends.
            InitialiseUserAccountsAsync();
            IsActiveUserSeperatorVisible = UserAccountViewModels.Any();
            // These subscriptions stay active until CleanUp, which OnFinished calls, so an
            // instance stops reacting to these events once it has finished.
            _eventAggregator.Subscribe<RemoveAccountEvent>(this, OnRemoveAccount);
            _eventAggregator.Subscribe<LogOutEvent>(this, OnLogOut);
            _eventAggregator.Subscribe<LogInEvent>(this, OnLogInEvent);

            AddAnotherAccountCommand = new RelayCommand(ExecuteAddAnotherAccount, CanExecuteAddAnotherAccount);
            ClickHereForHelpCommand = new RelayCommand(ExecuteClickHereForHelp, CanExecuteClickHereForHelp);
            LoadMoreCommand = new RelayCommand(ExecuteLoadMoreCommand, CanExecuteLoadMore);
            ClickBackCommand = new RelayCommand(ExecuteClickBack, CanExecuteClickBack);
        }

        /// <summary>
        /// Backing delegate for Finished, kept as a field so OnFinished can invoke it directly.
        /// </summary>
        event EventHandler<EventArgs> _finished;
        public event EventHandler<EventArgs> Finished
        {
            add { _finished = (EventHandler<EventArgs>)Delegate.Combine(_finished, value); }
            remove { _finished = (EventHandler<EventArgs>)Delegate.Remove(_finished, value); }
        }

        public ObservableCollection<UserAccountViewModel> UserAccountViewModels
        {
            get { return _userAccountViewModels; }
            set
            {
                SetProperty(ref _userAccountViewModels, value, nameof(UserAccountViewModels));
                // Replacing the whole collection re-derives the load-more, scrollbar and separator
                // flags from the new count.
                HandleVisibilityOfControls();
            }
        }

        public Visibility IsLoadMoreVisible { get => _isLoadMoreVisible; set => SetProperty(ref _isLoadMoreVisible, value, "IsLoadMoreVisible"); }
        public ScrollBarVisibility IsScrollbarVisible { get => _isScrollbarVisible; set => SetProperty(ref _isScrollbarVisible, value, "IsScrollbarVisible"); }

        public int SelectedAccountIndex
        {
            get => _selectedAccountIndex;
            set
            {
                // While the background writer still has pending saves, the selection is not
                // applied at once: a modal pending-saves window is shown, and the selection and
                // log-in run from its Loaded handler while ShowDialog blocks this setter.
                if (!_clinicalSystemBackgroundWriter.CanExit)
                {
                    void handler(object s, EventArgs args)
                    {
                        SetProperty(ref _selectedAccountIndex, value, "SelectedAccountIndex");
                        LogInToSelectedAccountAsync();
                    };

                    var pendingSaveOperationsWindow = new PendingSaveOperationsWindow(_clinicalSystemBackgroundWriter);
                    pendingSaveOperationsWindow.Loaded += handler;
                    var result = pendingSaveOperationsWindow.ShowDialog();
                }
                else
                {
                    SetProperty(ref _selectedAccountIndex, value, "SelectedAccountIndex");
                    LogInToSelectedAccountAsync();
                }

            }
        }
        public Visibility IsActiveUserVisible { get => _isActiveUserVisible; set => SetProperty(ref _isActiveUserVisible, value, "IsActiveUserVisible"); }

        public ILogInViewModel LogInViewModel => _logInViewModel;
        public LogInMode LoginMode { get => _loginMode; set => SetProperty(ref _loginMode, value, "LoginMode"); }
        public string UserName { get => LogInViewModel.UserName; set => LogInViewModel.UserName = value; }
        public bool IsBackButtonVisible { get => _isBackButtonVisible; set => SetProperty(ref _isBackButtonVisible, value, "IsBackButtonVisible"); }
        public bool IsActiveUserSeperatorVisible { get => _isActiveUserSeperatorVisible; set => SetProperty(ref _isActiveUserSeperatorVisible, value, "IsActiveUserSeperatorVisible"); }

        /// <summary>
        /// The four commands' CanExecute checks test the inverse of this condition, so every
        /// command is disabled exactly when IsDisabled is true.
        /// </summary>
        public bool IsDisabled => UIEnabler.Enabled == 0;
        public ICommand AddAnotherAccountCommand { get; }
        public ICommand ClickHereForHelpCommand { get; }
        public ICommand LoadMoreCommand { get; }
        public ICommand ClickBackCommand { get; }

        /// <summary>
        /// Removes this instance from all three subscriptions made in the constructor; OnFinished
        /// calls it before raising Finished.
        /// </summary>
        public void CleanUp()
        {
            _eventAggregator.Unsubscribe<RemoveAccountEvent>(this);
            _eventAggregator.Unsubscribe<LogOutEvent>(this);
            _eventAggregator.Unsubscribe<LogInEvent>(this);
        }

        public void HandleActiveAccountSelection()
        {
            OnFinished();
        }

        #region Command handlers

        private bool CanExecuteClickBack(object arg)
        {
            return UIEnabler.Enabled != 0;
        }

        private void ExecuteClickBack(object obj)
        {
            // Returns from the username-and-password form to the account list, showing the
            // active-user area only when there is at least one account.
            IsScrollbarVisible = ScrollBarVisibility.Visible;
            LoginMode = LogInMode.UsernameAndPassword;
            IsActiveUserVisible = UserAccountViewModels.Any() == true ? Visibility.Visible : Visibility.Collapsed; ;
            // Prefills the current account's user name, or null when no account is marked current.
            LogInViewModel.UserName = UserAccountViewModels.FirstOrDefault(t => t.UserAccount.IsCurrent)?.UserAccount?.UserName;
        }

        #endregion

        private void OnLogInEvent(LogInEvent actionInfo)
        {
            // Reloads the list so it reflects the account that has just logged in, then finishes
            // this window.
            InitialiseUserAccountsAsync();
            OnFinished();
        }

        private async void OnLogOut(LogOutEvent logOutEvent)
        {
            // The log-out is awaited first so that the reload below reads the repository after the
            // account manager has finished.
            await OnLogOutAsync(logOutEvent);
            InitialiseUserAccountsAsync();
        }

        private async Task OnLogOutAsync(LogOutEvent logOutEvent)
        {
            // String.Equals treats two nulls as equal, so the comparison only selects the
            // current-user branch when the event names the account marked IsCurrent.
            if (String.Equals(UserAccountViewModels.FirstOrDefault(t => t.UserAccount.IsCurrent)?.UserAccount?.UserName, logOutEvent.UserName))
            {
                if (await _accountManager.TryCurrentUserLogOutAsync())
                {
                    // Only a successful log-out of the current user ends the window and asks for
                    // the widget to close; on failure nothing changes.
                    HandleVisibilityOfControls();
                    OnFinished();
                    RaiseCloseBuddyEvent();
                }
            }
            else
            {
                await _accountManager.TryLogOutAsync(logOutEvent.UserName, true);
            }
        }

        private void OnRemoveAccount(RemoveAccountEvent removeAccountEvent)
        {
            RemoveAccountAsync(removeAccountEvent?.UserName);
        }

        private async void RemoveAccountAsync(string userName)
        {
            // Removing the current account requires logging it out first; if that fails, the
            // method returns before the repository or the list is touched.
            var activeAccount = UserAccountViewModels.Where(t => t.UserAccount.IsCurrent).FirstOrDefault();
            if (String.Equals(activeAccount?.UserAccount.UserName, userName))
            {
                if (!await _accountManager.TryCurrentUserLogOutAsync())
                {
                    return;
                }

                await _userAccountRepository.RemoveAccountAsync(userName);
                UserAccountViewModels.Remove(activeAccount);
                OnFinished();
                RaiseCloseBuddyEvent();
            }
            else
            {
                // For a non-current account the list entry is looked up by user name, then removed
                // from storage and from the list, and the view falls back to the
                // username-and-password form when no accounts remain.
                var toRemove = UserAccountViewModels.Where(t => t.UserAccount.UserName == userName).FirstOrDefault();
                await _userAccountRepository.RemoveAccountAsync(userName);
                UserAccountViewModels.Remove(toRemove);
                HandleVisibilityOfControls();
                if (UserAccountViewModels.Count < 1)
                {
                    LoginMode = LogInMode.UsernameAndPassword;
                }
            }

            // With a single account left there is nothing to separate it from, so its
            // active-account separator is hidden.
            if (UserAccountViewModels.Count() == 1)
            {
                UserAccountViewModels[0].IsActiveAccountSeparatorVisible = false;
            }
        }

        private async void InitialiseUserAccountsAsync()
        {
            // The list is cleared before the await, so bindings briefly see an empty collection
            // while accounts are read.
            UserAccountViewModels.Clear();
            var userAccounts = await _userAccountRepository.GetAccountsAsync();

            if (userAccounts.Any())
            {
                // The current account is added first so it sits at index 0, which
                // LogInToSelectedAccountAsync relies on when it clears the old current flag. Its
                // separator is shown only when other accounts follow it, e.g. three accounts give
                // true, a single account gives false.
                var activeUser = userAccounts.FirstOrDefault(t => t.IsCurrent);
                if (activeUser != null)
                {
                    var isMoreThanOneUser = userAccounts.Count() > 1;
                    var userAccountViewModel = new UserAccountViewModel(_eventAggregator);
                    userAccountViewModel.UserAccount = activeUser;
                    userAccountViewModel.IsActiveAccountSeparatorVisible = isMoreThanOneUser;
                    UserAccountViewModels.Add(userAccountViewModel);
                }

                // Accounts not marked current are appended in repository order after the current
                // one.
                foreach (var userAccount in userAccounts)
                {
                    if (!userAccount.IsCurrent)
                    {
                        var userAccountViewModel = new UserAccountViewModel(_eventAggregator);
                        userAccountViewModel.UserAccount = userAccount;
                        UserAccountViewModels.Add(userAccountViewModel);
                    }
                }
            }

            HandleVisibilityOfControls();
        }

        private bool CanExecuteLoadMore(object arg)
        {
            return UIEnabler.Enabled != 0;
        }

        private void ExecuteLoadMoreCommand(object obj)
        {
            // Load more is a one-way switch: the scrollbar becomes automatic and the button is
            // hidden until HandleVisibilityOfControls runs again.
            IsScrollbarVisible = ScrollBarVisibility.Auto;
            IsLoadMoreVisible = System.Windows.Visibility.Collapsed;
        }

        private bool CanExecuteClickHereForHelp(object arg)
        {
            return UIEnabler.Enabled != 0;
        }

        private void ExecuteClickHereForHelp(object obj)
        {
            // Passes the help URL read from settings in the constructor to Process.Start.
            Process.Start(_helpUrl);
        }

        private bool CanExecuteAddAnotherAccount(object arg)
        {
            return UIEnabler.Enabled != 0;
        }

        private void ExecuteAddAnotherAccount(object obj)
        {
            // Clears the credentials on the inner log-in view model and shows the empty
            // username-and-password form without the active-user area.
            UserName = string.Empty;
            LogInViewModel.Password = string.Empty;
            LoginMode = LogInMode.UsernameAndPassword;
            IsActiveUserVisible = Visibility.Collapsed;
            HandleVisibilityOfControls();
        }

        private void HandleVisibilityOfControls()
        {
            // A null collection takes the first branch, so the else branch never reads a null
            // list. With more than seven accounts, load more is shown only while the active-user
            // area is visible; e.g. eight accounts with that area collapsed leave every flag as it
            // was.
            if (UserAccountViewModels == null ? true : UserAccountViewModels.Count() > 7)
            {
                if (IsActiveUserVisible == Visibility.Visible)
                {
                    IsLoadMoreVisible = Visibility.Visible;
                    return;
                }
            }
            else
            {
                // With zero to seven accounts all fit, so load more is hidden, the scrollbar is
                // shown and the separator follows whether any account exists.
                IsActiveUserSeperatorVisible = UserAccountViewModels.Any();
                IsLoadMoreVisible = System.Windows.Visibility.Collapsed;
                IsScrollbarVisible = System.Windows.Controls.ScrollBarVisibility.Visible;
            }
        }

        private async void LogInToSelectedAccountAsync()
        {
            // A negative index, such as -1 for no selection, is ignored.
            if (SelectedAccountIndex < 0)
            {
                return;
            }

            var selectedAccount = UserAccountViewModels[SelectedAccountIndex];
            // When an account cannot be logged in to silently, the form switches to username and
            // password prefilled with that user name, and the back button is shown so the user can
            // return to the list.
            if (selectedAccount.UserAccount == null || (await _accountManager.TryLogInAsync(selectedAccount.UserAccount)) == false)
            {
                UserName = selectedAccount.UserAccount.UserName;
                LoginMode = LogInMode.UsernameAndPassword;
                IsBackButtonVisible = true;
                return;
            }

            // Index 0 holds the previously current account, because the loader puts it first; its
            // flag is cleared before the selected account is marked current. Example: selecting
            // index 2 sets entry 0 to false and entry 2 to true, and both are saved. Selecting
            // index 0 clears and then sets the same flag, so it ends up current.
            if (UserAccountViewModels[0].UserAccount.IsCurrent)
            {
                UserAccountViewModels[0].UserAccount.IsCurrent = false;
            }

            selectedAccount.UserAccount.IsCurrent = true;
            await _userAccountRepository.UpdateAccountAsync(selectedAccount.UserAccount);
            await _userAccountRepository.UpdateAccountAsync(UserAccountViewModels[0].UserAccount);
            OnFinished();
        }

        private void OnFinished()
        {
            CleanUp();
            // Finished is raised through the dispatcher's BeginInvoke rather than inline, after
            // the active-user area is made visible.
            _dispatchProvider.BeginInvoke(() =>
            {
                IsActiveUserVisible = Visibility.Visible;

                _finished?.Invoke(this, EventArgs.Empty);
            });
        }

        private void RaiseCloseBuddyEvent()
        {
            // Publishes a request to close the widget, with this view model as the event source.
            _eventAggregator.Publish(new CloseWidgetEvent(this));
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            set
            {
                // The inner log-in view model is given the same owning window before the base
                // property is set, so dialogs from either view model share one owner.
                LogInViewModel.OwningWindow = value;
                base.OwningWindow = value;
            }
        }
    }
}
