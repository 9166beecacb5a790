/*
 * Pub/sub event signalling a conversation status change, carrying only its sender.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.InTray;

public class ConversationStatusChangedEvent : PubSubEvent
{
    public ConversationStatusChangedEvent(object sender) : base(sender)
    {
    }
}
