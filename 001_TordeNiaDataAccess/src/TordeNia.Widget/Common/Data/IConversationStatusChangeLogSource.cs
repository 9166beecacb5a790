/*
 * One entry of a conversation's status history: the clinician who changed it, when, and the new
 * status.
 */
using System;

namespace TordeNia.Widget.Common.Data
{
    public enum ConversationStatus
    {
        /// <summary>
        /// Open is value zero, so an unset status reads as Open, not Unknown.
        /// </summary>
        Open,
        Closed,
        Reopened,
        Unknown
    }

    public interface IConversationStatusChangeLogSource
    {
        string ClinicianId { get; }
        string Title { get; }
        string FirstName { get; }
        string LastName { get; }
        DateTime ChangedAt { get; }
        ConversationStatus NewStatus { get; }
    }
}
