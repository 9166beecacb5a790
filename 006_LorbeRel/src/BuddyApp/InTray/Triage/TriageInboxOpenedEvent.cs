/*
 * Pub-sub event that only passes its sender to the PubSubEvent base.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.InTray.Triage
{
    public class TriageInboxOpenedEvent : PubSubEvent
    {
        public TriageInboxOpenedEvent(object sender) : base(sender)
        {
        }
    }
}
