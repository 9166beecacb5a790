/*
 * Filter for failed messages, split into Open and Done.
 */
namespace TordeNia.DataAccess.InTray.FailedMessages
{
    public enum FailedMessageStatusFilter
    {
        Open,
        Done
    }
}
