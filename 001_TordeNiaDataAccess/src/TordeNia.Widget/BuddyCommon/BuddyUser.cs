/*
 * Extends a person with practice details, a user level and a login token with its expiry. The
 * token and expiry can only be set through the static factory, because their setters are private
 * and the constructor leaves them at null and DateTime.MinValue.
 */
using System;

namespace TordeNia.Widget.BuddyCommon
{
    public class BuddyUser : BuddyPerson, IBuddyUser
    {
        /// <summary>
        /// Passes no title to the base, so Title starts empty for every user built here.
        /// </summary>
        public BuddyUser(
            string id,
            string firstName,
            string lastName,
            string odsCode, 
            string practiceId,
            string userLevel) : base(id, firstName, lastName)
        {
            OdsCode = odsCode;
            PracticeId = practiceId;
            UserLevel = userLevel;
        }

        public string LoggedInToken { get; private set; }
        public string OdsCode { get; }
        public string PracticeId { get; }
        public DateTime TokenValidTo { get; private set; }
        public string UserLevel { get; }

        public static IBuddyUser GetUser(
            string userId,
            string firstName,
            string lastName,
            string loggedInToken,
            string odsCode, 
            string practiceId,
            DateTime tokenValidTo,
            string userLevel)
        {
            return new BuddyUser(userId, firstName, lastName, odsCode, practiceId, userLevel)
            {
                LoggedInToken = loggedInToken,
                TokenValidTo = tokenValidTo
            };
        }
    }
}
