/*
 * Pub-sub event with no payload beyond the sender passed to its base.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Launcher;

public class WidgetClosedEvent : PubSubEvent
{
    public WidgetClosedEvent(object sender) : base(sender) { }
}
