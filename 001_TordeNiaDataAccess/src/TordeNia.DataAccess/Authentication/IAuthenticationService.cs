/*
 * Signs a user in either with a user name and password or with a user reference and logged-in
 * flag, each returning a UserSession, and signs out by reference and token.
 */
using System.Threading.Tasks;

namespace TordeNia.DataAccess.Authentication
{
    public interface IAuthenticationService
    {
        Task<UserSession> AuthenticateAsync(string userName, string password, string version, string installationContext);
        Task<UserSession> AuthenticateAsync(string userReference, bool isLoggedIn, string version, string installationContext);
        Task LogoutAsync(string userReference, string loginToken);
    }
}
