/*
 * Pub-sub event announcing that a widget should close, carrying only its sender.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Logon.Events
{
    public class CloseWidgetEvent : PubSubEvent
    {
        public CloseWidgetEvent(object sender) : base(sender)
        {
        }
    }
}
