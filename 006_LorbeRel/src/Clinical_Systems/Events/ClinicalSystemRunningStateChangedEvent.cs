/*
 * A pub-sub event with no payload: subscribers receive only the sender passed to the base
 * constructor.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.ClinicalSystems.Events
{
    public class ClinicalSystemRunningStateChangedEvent : PubSubEvent
    {
        public ClinicalSystemRunningStateChangedEvent(object sender)
            : base(sender)
        {
        }
    }
}
