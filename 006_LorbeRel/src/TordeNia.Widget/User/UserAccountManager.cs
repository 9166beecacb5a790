/*
 * Signs user accounts in and out through an authentication service, and records each successful
 * sign-in as the current user in the shared buddy state. Sign-in uses either a user name and
 * password or a stored account's user reference, and both routes pass the installed version number
 * and installer context. The account-based routes share AuthenticateAsync. Sign-out looks the
 * account up in the repository, calls the service, then updates the repository. Service failures
 * are logged and returned as null or false instead of being thrown.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using TordeNia.DataAccess.Authentication;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget.Logon
{
    public class UserAccountManager : IUserAccountManager
    {
        private IUserAccountRepository _userAccountRepository;
        private readonly IAuthenticationService _authenticationService; 
        private readonly IApplicationVersionProvider _applicationVersionProvider;
        private readonly IBuddyLoggerFactory _loggerFactory;
        private readonly IBuddyLogger _logger;
        private readonly IBuddyState _buddyState;

        public UserAccountManager(
            IUserAccountRepository userAccountRepository,
            IAuthenticationService authenticationService,
            IApplicationVersionProvider applicationVersionProvider,
            IBuddyLoggerFactory buddyLoggerFactory,
            IBuddyState buddyState)
        {
            _userAccountRepository = userAccountRepository;
            _authenticationService = authenticationService;
            _applicationVersionProvider = applicationVersionProvider;
            _loggerFactory = buddyLoggerFactory;
            // The logger is created once here, typed to this class, so every method logs under the
            // same source.
            _logger = _loggerFactory.GetLoggerFor<UserAccountManager>();
            _buddyState = buddyState;
        }

        public async Task<bool> TryAutoLogInAsync(UserAccount currentUserAccount)
        {
            // A null account skips authentication and yields false.
            if (currentUserAccount != null)
            {
                var session = await AuthenticateAsync(currentUserAccount);
                
                if (session != null)
                {
                    _buddyState.SetCurrentUser(session.User);

                    return true;
                }
            }

            return false;
        }
         
        public async Task<UserSession> TryLogInAsync(string userName, string password)
        {
            try
            {
                // Any exception from the service is logged and swallowed, so the caller gets null
                // both for a thrown failure and for a null session.
                var session = await _authenticationService.AuthenticateAsync(userName, password,
                    _applicationVersionProvider.InstalledVersionNumber,
                    _applicationVersionProvider.InstallerContext);

                if (session != null)
                {
                    // The current user is set only when a session comes back.
                    _buddyState.SetCurrentUser(session.User);
                    return session;
                }
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                _logger.Error(ex, ex.Message, nameof(AuthenticationException));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TryLogInAsync Error", nameof(AuthenticationException));
            }

            return null;
        }

        public async Task<bool> TryLogInAsync(IUserAccount userAccount)
        {
            var session = await AuthenticateAsync(userAccount);

            if (session != null)
            {
                _buddyState.SetCurrentUser(session.User);
                return true;
            }

            return false;
        }

        public async Task<bool> TryLogOutAsync(string userName, bool removeAccount)
        {
            var accounts = await _userAccountRepository.GetAccountsAsync();
            // Matching ignores case, so "Ann" finds an account stored as "ann". First runs outside
            // the try, so when no account matches, its InvalidOperationException reaches the
            // caller rather than becoming false.
            var userAccount = accounts.First(t => t.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase));

            try
            {
                await _authenticationService.LogoutAsync(
                    userAccount.UserReference,
                    userAccount.AccessToken);

                // The repository is updated only after the service logout completes. If
                // LogoutAsync throws, this step is skipped and false is returned.
                await _userAccountRepository.LoggedoutAsync(userAccount, removeAccount);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TryLogOutAsync Error", nameof(AuthenticationException));
                return false;
            } 

            return true;
        }

        public async Task<bool> TryCurrentUserLogOutAsync()
        {
            var userAccount = await _userAccountRepository.GetCurrentAccoutAsync();

            if (userAccount != null)
            {
                // The stored account's own RemoveAccountOnLogOut value decides whether the account
                // is removed. With no current account, the method returns false.
                return await TryLogOutAsync(userAccount.UserName, userAccount.RemoveAccountOnLogOut);
            }

            return false;
        }

        public async Task<UserSession> AuthenticateAsync(IUserAccount userAccount)
        {
            try
            {
                // Authenticates with the account's user reference and a true flag instead of a
                // password. Unlike its callers, this method does not set the current user.
                var session = await _authenticationService.AuthenticateAsync(userAccount.UserReference, true,
                    _applicationVersionProvider.InstalledVersionNumber,
                    _applicationVersionProvider.InstallerContext);

                return session;
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                _logger.Error(ex, ex.Message, nameof(AuthenticationException));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TryLogInAsync Error", nameof(AuthenticationException));
            }

            return null;
        }
    }
}
