/*
 * Stored user account: name and practice fields are read-only, while session data such as the
 * access token, SystmOne credential, login state, last login time and user references can be set.
 */
using System;

namespace TordeNia.Widget.Logon
{
	public interface IUserAccount
	{
		string UserName { get; }
		string FullName { get; }
		string PracticeId { get; }
		string PracticeName { get; }

		bool IsCurrent { get; set; }
		string UserReference { get; set; }
		string LegacyUserReference { get; set; }
		bool IsNHSMailAccount { get; set; }

		DateTime LastLoggedIn { get; set; }
		string AccessToken { get; set; }
		string SystmOneUserCredential { get; set; }
		bool LoggedIn { get; set; }
		bool HasEditedUserName { get; }
	}
}
