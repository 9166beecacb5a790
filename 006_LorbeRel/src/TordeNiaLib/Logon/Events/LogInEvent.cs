/*
 * Pub-sub event announcing a login, carrying only the sender given to the base.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Logon.Events
{
    public class LogInEvent : PubSubEvent
    {
        public LogInEvent(object sender) : base(sender)
        {
        }
    }
}
