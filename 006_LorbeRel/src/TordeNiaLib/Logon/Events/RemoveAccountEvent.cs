/*
 * Pub-sub event asking for an account's removal, taking the user name from a sender that must be a
 * UserAccountViewModel.
 */
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Logon.Events
{
    public class RemoveAccountEvent : PubSubEvent
    {
        public RemoveAccountEvent(object sender) : base(sender)
        {
            UserName = (sender as UserAccountViewModel).UserAccount.UserName;
        }

        public string UserName { get; }
    }
}
