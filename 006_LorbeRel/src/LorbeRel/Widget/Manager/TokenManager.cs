/*
 * Decides whether the current user's token needs refreshing and, if it does, re-authenticates
 * against the backend repository and turns the outcome into an ApplicationManagerResponse. Control
 * runs from CheckLoggedInUserToken through GetRefreshedToken, which looks up the current account,
 * to RefreshCurrentUserAuthorizationToken. That method posts authentication with the installed
 * version and installer context. Success statuses decode the returned JWT with BuddyTokenHandler
 * and store a BuddyUser in the shared buddy state, going through the dispatch provider when called
 * off its dispatcher thread. Failures map the HTTP status to a message key, and exceptions during
 * the refresh are logged and reported as a connect error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Logon;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.Widget.Manager
{
    public class TokenManager : ITokenManager
    {
        private readonly ITordeNiaConnectRepository _myGpRepository;
        private readonly IBuddyState _buddyState;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IBuddyLogger _logger;
        private readonly IUserAccountRepository _userAccountRepository;
        private readonly IApplicationVersionProvider _applicationVersionProvider;

        /// <summary>
        /// Maps a failure status to a function that builds a message key from the response; only
        /// BadRequest inspects the body, so Message "LinkedUserInvalid" gives
        /// "LinkedUserIsInvalidErrorMessage" and any other message gives
        /// "UserAccountIsInvalidErrorMessage".
        /// </summary>
        private static readonly Dictionary<HttpStatusCode, Func<AuthenticationResponse, string>> ApiMessageLookup =
            new Dictionary<HttpStatusCode, Func<AuthenticationResponse, string>>
            {
                { HttpStatusCode.BadRequest, response => { return response.Message == "LinkedUserInvalid" ? "LinkedUserIsInvalidErrorMessage" : "UserAccountIsInvalidErrorMessage"; }},
                { HttpStatusCode.PaymentRequired, response => { return "LicenceErrorMessage"; }},
                { HttpStatusCode.Forbidden, response => { return "CompassLicenceErrorMessage"; }},
                { HttpStatusCode.Conflict, response => { return "LicenceErrorMessage"; }},
                { HttpStatusCode.NotFound, response => { return "BingmeConflictErrorMessage"; }},
                { HttpStatusCode.MethodNotAllowed, response => { return "ConnectError"; }},
                { HttpStatusCode.Unauthorized, response => { return "ConnectError"; }},
            };

        public TokenManager(ITordeNiaConnectRepository myGpRepository, IBuddyState buddyState, IDispatchProvider dispatchProvider, IBuddyLoggerFactory loggerFactory, IUserAccountRepository userAccountRepository,
            IApplicationVersionProvider applicationVersionProvider)
        {
            _myGpRepository = myGpRepository;
            _buddyState = buddyState;
            _dispatchProvider = dispatchProvider;
            _userAccountRepository = userAccountRepository;
            _applicationVersionProvider = applicationVersionProvider;
            _logger = loggerFactory.GetLoggerFor<TokenManager>();
        }


        public ApplicationManagerResponse CheckLoggedInUserToken()
        {
            // A current token returns success at once with no network call; only an out-of-date
            // token triggers re-authentication.
            return !_buddyState.IsTokenOutOfDate
                ? GetNotOutOfDateResponse()
                : GetRefreshedToken();
        }

        private ApplicationManagerResponse GetNotOutOfDateResponse()
        {
            var response = new ApplicationManagerResponse
            {
                IsOutOfDate = false,
                callSuccessful = true,
            };
            return response;
        }

        private ApplicationManagerResponse GetRefreshedToken()
        {
            // Blocks on the async lookup through Result, outside the try block below, so a failure
            // here reaches the caller as an exception instead of becoming a ConnectError response.
            var loggedInUser = _userAccountRepository.GetCurrentAccoutAsync();
            return RefreshCurrentUserAuthorizationToken(loggedInUser.Result.UserReference, false);
        }

        private ApplicationManagerResponse RefreshCurrentUserAuthorizationToken(string userReference, bool isLoggedIn)
        {
            try
            {
                var response = _myGpRepository.PostAuthenticate(userReference, isLoggedIn, _applicationVersionProvider.InstalledVersionNumber, _applicationVersionProvider.InstallerContext);
                // OK, Created and Accepted store the new user before reporting success; 400, 403
                // and 409 get a message from the lookup; 503 gets its own key; every other status
                // becomes ConnectError.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                    case HttpStatusCode.Accepted:
                        SetCurrentUser(response.Token, response.userLevel);
                        return GetOkAuthTokenResponse(response);
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.Conflict:
                        return GetBadBackendAuthTokenResponse(response, false);
                    case HttpStatusCode.ServiceUnavailable:
                        return GetCatchallBadAuthTokenResponse(response, "ServiceUnavailableErrorMessage");
                    default:
                        return GetCatchallBadAuthTokenResponse(response, "ConnectError");
                }
            }
            catch (Exception ex)
            {
                // Also catches failures while decoding and storing the token, so a malformed token
                // ends here too; no response object exists, hence null below.
                _logger.Error(ex, nameof(RefreshCurrentUserAuthorizationToken), $"Couldn't refresh authorization token to be used for requests against the GPBuddy Bingme API for user with received userReference");
                return GetCatchallBadAuthTokenResponse(null, "ConnectError");
            }
        }
        /// <summary>
        /// callSuccessful is set only here and in GetNotOutOfDateResponse; the failure builders
        /// never assign it.
        /// </summary>
        private ApplicationManagerResponse GetOkAuthTokenResponse(AuthenticationResponse response)
        {
            var applicationManagerResponse = new ApplicationManagerResponse
            {
                Message = string.Empty,
                IsOutOfDate = false,
                callSuccessful = true,
                StatusCode = response.StatusCode,
                TokenLifetime = response.TokenLifetime
            };

            return applicationManagerResponse;
        }

        /// <summary>
        /// The only caller passes wasSuccessful false, so IsOutOfDate is false and TokenLifetime
        /// empty; Forbidden yields "CompassLicenceErrorMessage", and a status missing from the
        /// lookup yields an empty message.
        /// </summary>
        private ApplicationManagerResponse GetBadBackendAuthTokenResponse(AuthenticationResponse response, bool wasSuccessful)
        {
            var applicationManagerResponse =  new ApplicationManagerResponse
                {
                    Message = ApiMessageLookup.TryGetValue(response.StatusCode, out var buildMessage) ? buildMessage(response) : string.Empty,
                    IsOutOfDate = wasSuccessful,
                    StatusCode = response.StatusCode,
                    TokenLifetime = wasSuccessful ? response.TokenLifetime : string.Empty
                };
            return applicationManagerResponse;
        }

        /// <summary>
        /// StatusCode is copied only when a response exists; the exception path passes null and
        /// leaves it unset.
        /// </summary>
        private ApplicationManagerResponse GetCatchallBadAuthTokenResponse(AuthenticationResponse response, string message = "")
        {
            var applicationManagerResponse = new ApplicationManagerResponse
                {
                    Message = message,
                    IsOutOfDate = false
                };
            if (response != null)
            {
                applicationManagerResponse.StatusCode = response.StatusCode;

            }
            return applicationManagerResponse;
        }

        private void SetCurrentUser(string token, string userLevel)
        {
            // Buddy state is updated on the dispatcher thread; from any other thread the update is
            // handed to the dispatch provider and this method returns without running it directly.
            if (System.Threading.Thread.CurrentThread != _dispatchProvider.DispatcherThread)
            {
                _dispatchProvider.Invoke(() =>
                {
                    SetCurrentUserInBuddyState(token, userLevel);
                });
                return;
            }
            SetCurrentUserInBuddyState(token, userLevel);
        }
        private void SetCurrentUserInBuddyState(string token, string userLevel) 
        {
            _logger.Info(nameof(SetCurrentUserInBuddyState), $"setting current user");
            // Claims read below come back as empty strings when absent, so a token lacking "un" or
            // "Claim.TenantId" still produces a user with blank fields.
            var tokenHandler = new BuddyTokenHandler(token);
            var currentUserReference = tokenHandler.GetClaimValue("user_ref");
            // Expiry comes from the token's lifetime measured from now, not from its ValidTo value
            // directly.
            var currentTokenExpiryTime = tokenHandler.GetTokenExpiry();
            _buddyState.SetCurrentUser(BuddyUser.GetUser(tokenHandler.GetClaimValue("un"), tokenHandler.GetClaimValue("fn"), tokenHandler.GetClaimValue("ln"), token, tokenHandler.GetClaimValue("EGU_1_BIN"), tokenHandler.GetClaimValue("Claim.TenantId"), currentTokenExpiryTime, userLevel));
        }
    }
}
