/*
 * A pub-sub event that carries no data beyond the sender given to its base constructor.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.ClinicalSystems.Events
{
    public class CurrentPatientChangedEvent : PubSubEvent
    {
        public CurrentPatientChangedEvent(object sender)
            : base(sender)
        {
        }
    }
}
