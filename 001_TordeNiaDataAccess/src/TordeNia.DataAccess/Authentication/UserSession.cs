/*
 * Pairs a user with a reference string; both are fixed at construction and cannot change
 * afterward.
 */
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.DataAccess.Authentication
{
    public class UserSession
    {
        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public UserSession(IBuddyUser user,string userReference)
        {
            User = user;
            UserReference = userReference;
        }
        public IBuddyUser User { get; }
        public string UserReference { get; }
    }
}
