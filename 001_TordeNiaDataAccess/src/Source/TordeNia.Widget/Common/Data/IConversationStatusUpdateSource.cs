/*
 * Pairs a conversation id with a status, both as plain strings.
 */
namespace TordeNia.Widget.Common.Data
{
    public interface IConversationStatusUpdateSource
    {
        string ConversationId { get;  }
        string Status { get;  }
    }
}
