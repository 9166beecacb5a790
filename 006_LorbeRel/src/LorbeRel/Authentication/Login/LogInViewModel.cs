/*
 * Runs a login screen that offers two ways to sign in. In the first, the username and password
 * fields decide whether login is enabled, and the login command asks the account manager for a
 * session. In the second, the external flow opens a local HTTP listener, launches the configured
 * login URL, reads a token from the callback request and authenticates with it. Both paths end in
 * ProcessLogin, which marks the matching local account as current, publishes LogInEvent and raises
 * Finished on the dispatcher. _localHttpServer is created by WaitForLoginCallback and is then used
 * by the callback and cancel handlers, and WaitingForExternalAuth is true while an external
 * attempt is pending.
 */
using Microsoft.Win32;
using TordeNia.ClinicalSystems;
using TordeNia.DataAccess.Authentication;
using TordeNia.DataAccess.Http;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Logon.Events;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.Logon
{
    public partial class LogInViewModel : ViewModelBase, ILogInViewModel, IViewModel
    {
        #region Properties

        private string _password;

        /// <summary>
        /// Gets or Sets Password to validate against backend service
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                // The value is stored before validating, because ValidateUsernamePassword reads
                // both properties back.
                SetProperty(ref _password, value, "Password");
                ValidateUsernamePassword();
            }
        }

        private string _userName;
        /// <summary>
        /// Gets or Sets Username to validate against backend service
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                SetProperty(ref _userName, value, "UserName");
                ValidateUsernamePassword();
            }
        }

        /// <summary>
        /// Only ValidateUsernamePassword sets this to true; a failed password login and a completed
        /// login both set it back to false.
        /// </summary>
        private bool _isLoginEnabled;
        /// <summary>
        /// Gets or sets a property, enabling the user to proceed to authentication if a valid username and password is entered
        /// </summary>
        public bool IsLoginEnabled
        {
            get
            {
                return _isLoginEnabled;
            }
            set
            {
                SetProperty(ref _isLoginEnabled, value, "IsLoginEnabled");
            }
        }

        /// <summary>
        /// Set when a password login returns no session, and cleared in OnFinished once a login
        /// completes.
        /// </summary>
        private bool _isAuthenticationError;
        /// <summary>
        /// Gets or Sets a property that determines if there was an issue with user authentication
        /// </summary>
        public bool IsAuthenticationError
        {
            get
            {
                return _isAuthenticationError;
            }
            set
            {
                SetProperty(ref _isAuthenticationError, value, "IsAuthenticationError");
            }
        }

        /// <summary>
        /// True from the start of an external login until its callback has been processed or the
        /// user cancels it.
        /// </summary>
        private bool _waitingForExternalAuth;

        public bool WaitingForExternalAuth
        {
            get
            {
                return _waitingForExternalAuth;
            }
            set
            {
                SetProperty(ref _waitingForExternalAuth, value, "WaitingForExternalAuth");

                OnPropertyChanged("WaitingForExternalAuth");
            }
        }

        /// <summary>
        /// Local store of saved accounts, which ProcessLogin reads, updates and adds to.
        /// </summary>
        private IUserAccountRepository _userAccountRepository;

        private readonly IEventAggregator _eventAggregator;

        private readonly IDispatchProvider _dispatchProvider;

        private readonly IUserAccountManager _accountManager;

        private readonly IUserConfirmationProvider _userConfirmationProvider;

        private readonly ISettingsProvider _settingsProvider;

        private readonly IBuddyState _buddyState;

        private string _helpUrl;

        private string _forgotPasswordUrl;

        /// <summary>
        /// Listener for the external login callback, null until the first external attempt starts.
        /// </summary>
        private LocalHttpServer _localHttpServer;


        /// <summary>
        /// Gets or sets a command used to perform the Login action
        /// </summary>
        public ICommand LoginCommand { get; }

        public ICommand LoginWithNHSMailCommand { get; }

        /// <summary>
        /// Gets or sets a command, this command is linked to an action, that will redirect the user to their configurated forgot password Url
        /// </summary>
        public ICommand ForgotPasswordCommand { get; }

        /// <summary>
        /// Gets or sets a command, this command is linked to an action, that will redirect the user to their configurated click here for help Url
        /// </summary>

        public ICommand ClickHereForHelpCommand { get; }

        /// <summary>
        /// Gets or sets a command, this command is linked to an action, that will cancel the external auth flow and return back to the login view model
        /// </summary>
        public ICommand CancelExternalAuthCommand { get; }

        #endregion

        public LogInViewModel(IUserAccountRepository userAccountRepository, IEventAggregator eventAggregator, IDispatchProvider dispatchProvider, ISettingsProvider settingsProvider, IUserAccountManager accountManager, IUserConfirmationProvider userConfirmationProvider, IBuddyState buddyState)
        {
            _userAccountRepository = userAccountRepository;
            _eventAggregator = eventAggregator;
            _dispatchProvider = dispatchProvider;

            // The help and forgot-password URLs are copied once here, while NHSMailLoginUrl is
            // read from _settingsProvider each time the command runs.
            _helpUrl = settingsProvider.LoginHelpUrl;
            _forgotPasswordUrl = settingsProvider.ForgotPasswordUrl;
            IsLoginEnabled = false;
            _accountManager = accountManager;
            _userConfirmationProvider = userConfirmationProvider;
            _settingsProvider = settingsProvider;
            _buddyState = buddyState;

            // Assigned to the field directly, so no change notification is raised during
            // construction.
            _waitingForExternalAuth = false;

            // CanExecuteLogin always returns true, so the command itself never checks
            // IsLoginEnabled.
            LoginCommand = new RelayCommand(ExecuteLogin, CanExecuteLogin);
            LoginWithNHSMailCommand = new RelayCommand(ExecuteLoginWithNHSMail);
            ForgotPasswordCommand = new RelayCommand(ExecuteForgotPassword, CanExecuteForgotPassword);
            ClickHereForHelpCommand = new RelayCommand(ExecuteClickHereForHelp, CanExecuteClickHereForHelp);
            CancelExternalAuthCommand = new RelayCommand(ExecuteCancelExternalAuth);
        }

        
        #region EventHandlers

        /// <summary>
        /// Raised by OnFinished on the dispatcher after a login of either kind has been processed.
        /// </summary>
        public event EventHandler<EventArgs> Finished;

        #endregion

        private bool CanExecuteClickHereForHelp(object arg)
        {
            return true;
        }

        /// <summary>
        /// Executes action on Requesting URL Navigatation, redirecting the user to the "Click Here For Help" link in external browser
        /// </summary>
        private void ExecuteClickHereForHelp(object obj)
        {
            Process.Start(_helpUrl);
        }

        /// <summary>
        /// Validates a users credentials, setting the enabled value of the Login Button
        /// </summary>
        private void ValidateUsernamePassword()
        {
            // Both fields must hold a non-whitespace character; for example, UserName "a" with
            // Password " " gives false.
            IsLoginEnabled = !String.IsNullOrWhiteSpace(this.Password) && !String.IsNullOrWhiteSpace(this.UserName) ? true : false ;
        }

        private void ExecuteForgotPassword(object obj)
        {
            Process.Start(_forgotPasswordUrl);
        }

        private bool CanExecuteForgotPassword(object arg)
        {
            return true;
        }

        /// <summary>
        /// On a null session, login stays disabled until the user edits a field, because only the
        /// property setters re-run validation.
        /// </summary>
        private async void ExecuteLogin(object obj)
        {
            var userSession = await _accountManager.TryLogInAsync(UserName, Password);

            if (userSession == null)
            {
                IsAuthenticationError = true;
                IsLoginEnabled = false;
                return;
            }

            // ProcessLogin is async void, so this call returns before the account is saved.
            ProcessLogin(userSession, false);
        }

        /// <summary>
        /// An existing account matches by UserName ignoring case, so a stored "JSmith" matches a
        /// typed "jsmith". If the previously current account is also the match, it is saved first
        /// with IsCurrent false and then saved again as current.
        /// </summary>
        private async void ProcessLogin(UserSession userSession, bool isNHSMailAccount = false)
        {
            var userAccounts = await _userAccountRepository.GetAccountsAsync();

            var activeUserAccount = userAccounts.FirstOrDefault(t => t.IsCurrent);

            if (activeUserAccount != null)
            {
                activeUserAccount.IsCurrent = false;

                await _userAccountRepository.UpdateAccountAsync(activeUserAccount);
            }

            // In the external flow, UserName has already been set from the session's user Id
            // before this runs.
            var matchingUserAccount = userAccounts.FirstOrDefault(t => string.Equals(t.UserName, UserName, StringComparison.OrdinalIgnoreCase));

            // If there is no local user account
            if (matchingUserAccount == null)
            {
                //Create a new user account
                var newUserAccount = new UserAccount();

                newUserAccount.UserName = UserName;
                newUserAccount.FullName = userSession.User.FullName;
                newUserAccount.LastLoggedIn = DateTime.Now;

                newUserAccount.PracticeId = userSession.User.PracticeId;
                // The practice name is read from a named claim in the logged-in token, and only
                // new accounts get it.
                newUserAccount.PracticeName = new Manager.BuddyTokenHandler(userSession.User.LoggedInToken).GetClaimValue("EGU_1_DISPLAY");
                newUserAccount.AccessToken = userSession.User.LoggedInToken;
                newUserAccount.UserReference = userSession.UserReference;
                newUserAccount.IsNHSMailAccount = isNHSMailAccount;
                newUserAccount.IsCurrent = true;

                await _userAccountRepository.AddAccountAsync(newUserAccount);
            }
            else
            {
                //else update the existing account
                matchingUserAccount.IsCurrent = true;

                matchingUserAccount.UserReference = userSession.UserReference;
                matchingUserAccount.AccessToken = userSession.User.LoggedInToken;

                await _userAccountRepository.UpdateAccountAsync(matchingUserAccount);
            }

            // Publishing and resetting are sent to the dispatcher because, in the external flow,
            // this code runs on a Task.Run thread.
            _dispatchProvider.BeginInvoke(() =>
            {
                _eventAggregator.Publish(new LogInEvent(this));

                IsLoginEnabled = false; // reset
                OnFinished();
            });
        }

        private async void ExecuteCancelExternalAuth(object obj)
        {
            // _localHttpServer is null if no external attempt was started. The handler is detached
            // before closing, so a late request no longer triggers a login.
            if (_localHttpServer != null)
            {
                _localHttpServer.DataRecieved -= LocalHttpServer_DataRecieved;
                _localHttpServer.Close();
            }

            WaitingForExternalAuth = false;
        }

        /// <summary>
        /// The listener is opened before the browser is launched, so it is already there when the
        /// callback arrives.
        /// </summary>
        private async void ExecuteLoginWithNHSMail(object obj)
        {
            WaitingForExternalAuth = true;

            WaitForLoginCallback();

            Process.Start(_settingsProvider.NHSMailLoginUrl);
        }

        private bool CanExecuteLogin(object arg)
        {
            return true;
        }

        /// <summary>
        /// Dispatched again so the flag reset and the Finished handlers run on the dispatcher's
        /// thread.
        /// </summary>
        private void OnFinished()
        {
            _dispatchProvider.BeginInvoke(() =>
            {
                IsAuthenticationError = false;

                // Copying the delegate first keeps an unsubscribe between the null check and the
                // call from leaving it null.
                var handler = this.Finished;

                if (handler == null) return;

                handler(this, EventArgs.Empty);
            });
        }


        /// <summary>
        /// Each call creates a new listener and stores it in the shared field, replacing the
        /// earlier reference.
        /// </summary>
        public async void WaitForLoginCallback()
        {
            _localHttpServer = new LocalHttpServer();
            _localHttpServer.DataRecieved += LocalHttpServer_DataRecieved;
            _localHttpServer.OpenSocket("127.0.0.1", 46082);
        }

        private void LocalHttpServer_DataRecieved(object sender, HttpRequestData data)
        {
            // Detaching first means only the first request received is turned into a login
            // attempt.
            _localHttpServer.DataRecieved -= LocalHttpServer_DataRecieved;

            // Example: the query "?token=ab%2Bc&x=1" splits into "token=ab%2Bc" and "x=1", giving
            // the token "ab+c". A null query, a missing token, or a pair with more than one '='
            // leaves the token null.
            var query = (data.Query ?? string.Empty).TrimStart('?').Split('&');
            var token = query.Select(p => p.Split('=')).Where(p => p.Length == 2 && p[0] == "token").Select(p => Uri.UnescapeDataString(p[1])).FirstOrDefault();

            processLoginCallback(token);
        }

        /// <summary>
        /// The token is passed as UserReference on a new account flagged as external.
        /// AuthenticateAsync is started without an await, and its Result is read inside Task.Run so
        /// the blocking wait stays off the UI thread.
        /// </summary>
        private async void processLoginCallback(string token)
        {
            string successHtmlResponse = "";

            var userSession = _accountManager.AuthenticateAsync(new UserAccount() { UserReference = token, IsNHSMailAccount = true });

            try
            {
                await Task.Run(() =>
                {
                    if (userSession.Result != null)
                    {
                        // UserName must be set before ProcessLogin, which finds or creates the
                        // local account by that name.
                        UserName = userSession.Result.User.Id;
                        _buddyState.SetCurrentUser(userSession.Result.User);
                        ProcessLogin(userSession.Result, true);
                        _localHttpServer.FileResponse = "<!DOCTYPE html>" + successHtmlResponse;
                    }
                    else
                    {
                        // The warning is shown on the dispatcher, and its returned task is
                        // discarded, so the HTML reply is not held up by the dialog.
                        _dispatchProvider.BeginInvoke(() =>
                        {
                            _ = _userConfirmationProvider.ConfirmAsync(this, Properties.Resources.Login_Failed_NHSMail_Login_Text, Properties.Resources.TordeNia_Warning);
                        });

                        _localHttpServer.FileResponse = "<!DOCTYPE html>" + GetFailureMessage("");
                    }
                });
            }
            catch (Exception)
            {
                _localHttpServer.FileResponse = "<!DOCTYPE html>" + GetFailureMessage("");
            }
            finally
            {
                // Runs on every outcome, so the listener is closed and the waiting state cleared
                // after FileResponse has been set.
                WaitingForExternalAuth = false;
                _localHttpServer.Close();
            }
        }

        /// <summary>
        /// An empty message selects the generic failure text; any other message is wrapped between
        /// the detail and explanation resources. For example, "timeout" becomes Detail + "timeout"
        /// + Explanation, and either result is placed between the HTML header and footer.
        /// </summary>
        public string GetFailureMessage(string message = "")
        {
            if (string.Equals(message, string.Empty))
            {
                message = Properties.Resources.Login_Failed_NHSMail_Login_Text;
            }
            else
            {
                message = Properties.Resources.Login_Failed_NHSMail_Login_Text_Detail + message + Properties.Resources.Login_Failed_NHSMail_Login_Text_Detail_Explanation;
            }

            return Properties.Resources.Login_Failed_NHSMail_Login_HTML_Message_Header + message + Properties.Resources.Login_Failed_NHSMail_Login_HTML_Message_Footer;
        }

        #region ViewModelBase

        /// <summary>
        /// Passes straight through to the base implementation in both directions.
        /// </summary>
        public override System.Windows.Window OwningWindow
        {
            get
            {
                return base.OwningWindow;
            }

            set
            {
                base.OwningWindow = value;
            }
        }



        #endregion

    }
}
