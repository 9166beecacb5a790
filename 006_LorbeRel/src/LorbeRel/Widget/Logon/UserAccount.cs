using System;

namespace TordeNia.Widget.Logon
{
    /// <summary>
    /// An account that has signed in on this computer, as kept in the accounts file.
    /// </summary>
    public class UserAccount : IUserAccount
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string PracticeId { get; set; }
        public string PracticeName { get; set; }

        public bool IsCurrent { get; set; }
        public string UserReference { get; set; }
        public string LegacyUserReference { get; set; }
        public bool IsNHSMailAccount { get; set; }

        public DateTime LastLoggedIn { get; set; }
        public string AccessToken { get; set; }
        public string SystmOneUserCredential { get; set; }
        public bool LoggedIn { get; set; }
        public bool HasEditedUserName { get; set; }
        public bool RemoveAccountOnLogOut { get; set; }
    }
}
