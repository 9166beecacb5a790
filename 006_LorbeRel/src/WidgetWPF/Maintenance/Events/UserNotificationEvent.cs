/*
 * Pub-sub event carrying its sender plus a read-only text set once at construction.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.Launcher;

public class UserNotificationEvent : PubSubEvent
{
    public UserNotificationEvent(object sender, string text) : base(sender) => Text = text;

    public string Text { get; }
}
