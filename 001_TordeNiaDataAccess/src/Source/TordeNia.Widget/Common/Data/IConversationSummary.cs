/*
 * Identifies a conversation and the time of its most recent message.
 */
using System;

namespace TordeNia.Widget.Common.Data
{
    public interface IConversationSummary
    {
        string ConversationId { get; }
        DateTime RecentMessageDateTime { get; }
    }
}
