/*
 * Pairs a conversation id with a status as a small immutable value; neither field is validated.
 */
namespace TordeNia.Widget.Common.Data
{
    public readonly struct ConversationStatusUpdate
    {
        public ConversationStatusUpdate(string conversationId, ConversationStatus status)
        {
            ConversationId = conversationId;
            Status = status;
        }

        public string ConversationId { get; }
        public ConversationStatus Status { get; }
    }
}
