/*
 * A pub-sub event that carries, besides its sender, the conversation message it concerns. The
 * message is set once in the constructor and is read-only afterwards.
 */
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.ClinicalSystems.Events
{
    public class MessageFilingStatusChangedEvent : PubSubEvent
    {
        public MessageFilingStatusChangedEvent(object sender, ConversationMessage message)
            : base(sender)
        {
            Message = message;
        }

        public ConversationMessage Message { get; }
    }
}
