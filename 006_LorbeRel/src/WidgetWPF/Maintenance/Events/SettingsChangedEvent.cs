/*
 * Pub-sub event that carries only its sender, with no payload.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Maintenance.Events;

public class SettingsChangedEvent : PubSubEvent
{
    public SettingsChangedEvent(object sender) : base(sender) { }
}
