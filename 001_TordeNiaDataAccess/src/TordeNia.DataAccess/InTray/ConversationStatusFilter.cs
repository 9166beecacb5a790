/*
 * Filter choices for listing conversations: all replies, open, closed, sent or scheduled.
 */
namespace TordeNia.DataAccess.InTray
{
    public enum ConversationStatusFilter
    {
        AllReplies,
        Open,
        Closed,
        Sent,
        Scheduled
    }
}
