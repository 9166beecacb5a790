/*
 * Login and logout operations. TryLogInAsync has two overloads: one takes credentials and returns
 * a UserSession, the other takes a saved account and returns a bool. Logout by username can also
 * remove the account.
 */
using TordeNia.DataAccess.Authentication;
using System.Threading.Tasks;

namespace TordeNia.Widget.Logon
{
	public interface IUserAccountManager
	{
		Task<bool> TryAutoLogInAsync(UserAccount currentUserAccount);
		Task<UserSession> TryLogInAsync(string userName, string password);
		Task<bool> TryLogInAsync(IUserAccount userAccount);
		Task<bool> TryLogOutAsync(string userName, bool removeAccount);
		Task<bool> TryCurrentUserLogOutAsync();
		Task<UserSession> AuthenticateAsync(IUserAccount userAccount);
	}
}
