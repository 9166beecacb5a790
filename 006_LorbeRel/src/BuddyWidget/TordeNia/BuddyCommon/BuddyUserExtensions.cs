/*
 * Returns a user's full name, or the literal text "user" when the user or its name is null.
 */
using TordeNia.ClinicalSystems;

namespace TordeNia.Widget.BuddyCommon
{
    public static class BuddyUserExtensions
    {
        public static string GetFullName(this IBuddyUser user)
        {
            return user?.FullName ?? nameof(user);
        }
    }
}
