/*
 * Read-only contract for a signed-in user: identity, name parts, practice identifiers, a login
 * token with its expiry, and a user level.
 */
using System;

namespace TordeNia.Widget.BuddyCommon
{
    public interface IBuddyUser
    {
        string Id { get; }
        string FirstName { get; }
        string LastName { get; }
        string LoggedInToken { get; }
        string FullName { get; }
        string OdsCode { get; }
        string PracticeId { get; }

        DateTime TokenValidTo { get; }
        string UserLevel { get; }
    }
}
