/*
 * An event type that carries only its sender, through the PubSubEvent base.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Diagnostics
{
    public class ShowDiagnosticsEvent : PubSubEvent
    {
        public ShowDiagnosticsEvent(object sender) : base(sender)
        {
        }
    }
}
