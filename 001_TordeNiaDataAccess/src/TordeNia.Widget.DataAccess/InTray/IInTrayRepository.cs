/*
 * Declares the in-tray contract for reading and changing conversations. It covers paged
 * conversation lists, one conversation's detail by conversation id or by outgoing id, unread
 * messages, failed messages, and moving a message between patient-record filing states. Every
 * member returns a Task, so callers await each call.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.Widget.Common.Data;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.InTray
{
    public interface IInTrayRepository
    {
        Task<IGetConversationsResponse> GetAllConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationTypeFilter conversationTypeFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page);

        /// <summary>
        /// Unlike GetAllConversationsAsync, this list takes no ConversationTypeFilter, only status,
        /// extended filter and page.
        /// </summary>
        Task<IGetConversationsResponse> GetCliniciansConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page);

        Task<Conversation> GetConversationDetailAsync(string conversationId);
        Task<Conversation> GetConversationDetailByOutgoingIdAsync(string outgoingId);
        Task<UnreadMessagesResponse> GetUnreadMessagesAsync();
        /// <summary>
        /// Failed messages come back in the same IGetConversationsResponse type as conversation
        /// lists, filtered by a FailedMessageStatusFilter instead.
        /// </summary>
        Task<IGetConversationsResponse> GetFailedMessagesAsync(FailedMessageStatusFilter statusFilter, int page);
        Task UpdateConversationStatusAsync(string selectedConversationConversationId, ConversationStatus status);
        /// <summary>
        /// The three patient-record marks each take a message id and return a ConversationMessage,
        /// one for each of the adding, added and not-filed states.
        /// </summary>
        Task<ConversationMessage> MarkMessageAsAddingToPatientRecordAsync(string messageId);
        Task<ConversationMessage> MarkMessageAsAddedToPatientRecordAsync(string messageId);
        Task<ConversationMessage> MarkMessageAsNotFiledToPatientRecordAsync(string messageId);
        Task AddPqToClinicalRecordAsync(string messageId);
        Task CancelScheduledMessageAsync(string conversationId);
        Task MarkCoversationAsReadAsync(string conversationId);
        /// <summary>
        /// Toggle and retry take a failed-message id, not a conversation id, and return their own
        /// result types.
        /// </summary>
        Task<ToggleFailedMessageResult> ToggleFailedMessageStatusAsync(string failedMessageId);
        Task<RetryFailedMessageResult> RetryFailedMessageAsync(string failedMessageId);
    }
}
