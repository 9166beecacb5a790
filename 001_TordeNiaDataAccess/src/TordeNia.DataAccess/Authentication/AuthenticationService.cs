/*
 * Signs a user in against a remote service and turns the returned token into a user session. One
 * AuthenticateAsync overload posts a user name and password, and the other posts a stored
 * reference. Both read the response body, and on 200 they deserialize it and pass the token and
 * user level to CreateUser, which reads the user's details from the JWT's claims. Any other status
 * throws ServiceFailureException carrying the status and body. LogoutAsync asks the service to
 * delete the token. Each call creates and disposes its own HttpClient, so the only state between
 * calls is the two injected dependencies.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.talnoVikApi;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;

namespace TordeNia.DataAccess.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Provides the host and the endpoint paths. ConnectHost must be an absolute URI, because
        /// it is passed straight to the Uri constructor, which throws on a relative one.
        /// </summary>
        private readonly IEndPoints _endPoints;
        private readonly IBuddyLoggerFactory _buddyLoggerFactory;

        public AuthenticationService(IEndPoints endPoints, IBuddyLoggerFactory buddyLoggerFactory)
        {
            _endPoints = endPoints;
            _buddyLoggerFactory = buddyLoggerFactory;
        }

        /// <summary>
        /// Credential sign-in; on success the session pairs the built user with the Guid the
        /// service returns.
        /// </summary>
        public async Task<UserSession> AuthenticateAsync(string userName, string password, string version, string installationContext)
        {
            // request body
            CreateAuthenticationTokenRequest authorizeRequest = new CreateAuthenticationTokenRequest
            {
                username = userName,
                password = password,
                version = version,
                installationContext = installationContext
            };

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new System.Uri(_endPoints.ConnectHost);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // A relative AuthToken path is resolved against the BaseAddress set above, and an
                // absolute one is used as it stands.
                using (HttpResponseMessage responseMessage = await httpClient.PostAsJsonAsync(_endPoints.AuthToken, authorizeRequest))
                {
                    // The body is read before the status check so a failure message can include
                    // the service's reply.
                    var result = await responseMessage.Content.ReadAsStringAsync();

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        CreateAuthenticationTokenResponse createAuthenticationTokenResponse = JsonConvert.DeserializeObject<CreateAuthenticationTokenResponse>(result);
                        var buddyUser = CreateUser(createAuthenticationTokenResponse.Token, createAuthenticationTokenResponse.UserLevel);
                        return new UserSession(buddyUser, createAuthenticationTokenResponse.Guid);
                    }

                    // Unauthorized raises the same exception and message as any other non-OK
                    // status, so callers can only tell them apart by the status text in the
                    // message.
                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new TordeNia.Widget.Common.Exceptions.ServiceFailureException($"AuthenticationService: AuthenticateAsync: {responseMessage.StatusCode}, {result}");
                    }

                    throw new TordeNia.Widget.Common.Exceptions.ServiceFailureException($"AuthenticationService: AuthenticateAsync: {responseMessage.StatusCode}, {result}");
                }
            }
        }

        /// <summary>
        /// Sign-in by a stored reference sent as guid. isLoggedIn goes as the lowercase string
        /// "true" or "false" in the extended field.
        /// </summary>
        public async Task<UserSession> AuthenticateAsync(
            string userReference, bool isLoggedIn, string version, string installationContext)
        {
            // request body
            GetAuthenticationTokenByGuidRequest getAuthenticationTokenByGuidRequest = new GetAuthenticationTokenByGuidRequest
            {
                guid = userReference,
                extended = isLoggedIn.ToString().ToLower(), 
                version = version,
                installationContext = installationContext
            };

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new System.Uri(_endPoints.ConnectHost);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // This URL is absolute, built from ConnectHost plus "/getForGuid", so the
                // BaseAddress does not change where the request goes.
                using (HttpResponseMessage responseMessage = await httpClient.PostAsJsonAsync(_endPoints.ConnectHost + "/getForGuid", getAuthenticationTokenByGuidRequest))
                {
                    var result = await responseMessage.Content.ReadAsStringAsync();

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // This reply uses a different type, whose user level and guid members are
                        // lowercase, unlike the credential response.
                        AuthenticationResponse createAuthenticationTokenResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(result);
                        var buddyUser = CreateUser(createAuthenticationTokenResponse.Token, createAuthenticationTokenResponse.userLevel);
                        return new UserSession(buddyUser, createAuthenticationTokenResponse.guid);
                    }

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new TordeNia.Widget.Common.Exceptions.ServiceFailureException($"AuthenticationService: AuthenticateAsync: {responseMessage.StatusCode}, {result}");
                    }

                    throw new TordeNia.Widget.Common.Exceptions.ServiceFailureException($"AuthenticationService: AuthenticateAsync: {responseMessage.StatusCode}, {result}");
                }
            }
        }

        /// <summary>
        /// The response is not inspected, so a failing status does not throw here; only transport
        /// errors surface to the caller.
        /// </summary>
        public async Task LogoutAsync(string userReference, string loginToken)
        {
            string servicesUrl = _endPoints.ConnectHost;

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new System.Uri(servicesUrl + _endPoints.DeleteAuthToken);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                // The token is joined directly to the literal prefix with no separator.
                httpClient.DefaultRequestHeaders.Add("login-token-header", "login-token-prefix" + loginToken);
                // The target is ConnectHost, then DeleteAuthToken, then "/logout?userReference="
                // and the reference, concatenated as is; being absolute, it overrides the
                // BaseAddress.
                await httpClient.GetAsync(servicesUrl + _endPoints.DeleteAuthToken + "/logout?userReference=" + userReference);
            }
        }
    

    /// <summary>
    /// Builds the user from the JWT's claims plus the level that the service returned separately.
    /// </summary>
    private IBuddyUser CreateUser(string tokenString, string userLevel)
        {
            var handler = new JwtSecurityTokenHandler();
            // ReadToken only parses and does not verify the signature. If the string is not a JWT,
            // the cast yields null and the next line throws NullReferenceException.
            JwtSecurityToken jsonToken = handler.ReadToken(tokenString) as JwtSecurityToken;
            Claim[] claims = jsonToken.Claims.ToArray();
            
            var userName = claims.GetClaimValue("un");
            var firstName = claims.GetClaimValue("fn");
            var lastName = claims.GetClaimValue("ln");
            var userToken = tokenString;
            var odsCode = claims.GetClaimValue("EGU_1_BIN");
            var practiceId = claims.GetClaimValue("Claim.TenantId");
            // ValidTo is UTC and is converted to local time here; a token with no exp claim gives
            // DateTime.MinValue.
            DateTime expireClaim = jsonToken.ValidTo.ToLocalTime();

            return BuddyUser.GetUser(userName, firstName, lastName, userToken, odsCode, practiceId, expireClaim, userLevel);
        }
    }
}
