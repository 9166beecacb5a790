/*
 * Event payload that passes the sender to the PubSubEvent base and carries the previous and new
 * IBuddyUser, both fixed at construction because the properties are get-only.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.ClinicalSystems.Events
{
    public class CurrentUserChangedEvent : PubSubEvent
    {
        public CurrentUserChangedEvent(
            object sender,
            IBuddyUser oldBuddyUser,
            IBuddyUser newBuddyUser)
            : base(sender)
        {
            OldBuddyUser = oldBuddyUser;
            NewBuddyUser = newBuddyUser;
        }

        public IBuddyUser OldBuddyUser { get; }

        public IBuddyUser NewBuddyUser { get; }
    }
}
