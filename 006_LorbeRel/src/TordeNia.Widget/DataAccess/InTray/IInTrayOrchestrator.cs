using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.ViewModels.InTray;
using System.Collections.Generic;
using System.Threading.Tasks;
using TriageStatusFilter = TordeNia.DataAccess.InTray.Triage.TriageStatusFilter;

namespace TordeNia.Widget.DataAccess.InTray
{

    /// <summary>
    /// Registered with RegisterType, so each resolve builds a new orchestrator. Any state kept on
    /// an instance is not shared between view models.
    /// </summary>
    public interface IInTrayOrchestrator
	{
		Task<Common.Data.Conversation> GetConversationDetailAsync(string conversationId);
		Task<Common.Data.Conversation> GetConversationDetailByOutgoingIdAsync(string conversationId);
		Task<TriageDetailItem> GetTriageConversationDetailAsync(string conversationId);

		Task UpdateConversationStatusAsync(string selectedConversationConversationId, ConversationStatus status);
		Task CompleteConversationAsync(string conversationId);
		Task UnCompleteConversationAsync(string conversationId);
		/// <summary>
		/// The page number is passed through unchanged. The same filter enums feed the list queries
		/// below, each taking its own page.
		/// </summary>
		Task<IGetConversationsResponse> GetConversations(ConversationFilter filter, ConversationStatusFilter statusFilter, TriageTypeFilter triageTypeFilter, int page, bool hideSentAndScheduled, ConversationExtendedFilter extendedFilter);
		Task<int> UnreadMessageCount();
		Task<IGetConversationsResponse> GetAllConversationsAsync(ConversationStatusFilter statusFilter, ConversationTypeFilter conversationTypeFilter, ConversationExtendedFilter conversationExtendedFilter, int page);
		Task<IGetConversationsResponse> GetCliniciansConversationsAsync(ConversationStatusFilter statusFilter, ConversationExtendedFilter conversationExtendedFilter, int page);
        Task<IGetConversationsResponse> GetTriageRequestsAsync(TriageStatusFilter statusFilter, TriageScopeFilter scopeFilter, TriageTypeFilter triageTypeFilter, int page);
        Task<IGetConversationsResponse> GetFailedMessagesAsync(FailedMessageStatusFilter statusFilter, int page);

		Task AddTriageNoteAsync(string triageId, string note);
		Task<TordeNia.DataAccess.InTray.Triage.TriageUsersAndTeams> GetTriageUsersAndTeams(string triageId);
        Task RemoveTriageUserAssignmentAsync(string triageId, string userId);
        Task RemoveTriageTeamAssignmentAsync(string triageId, string teamId);
        /// <summary>
        /// The team or user id comes first and the triage id second, the opposite of the
        /// conversation assignment methods. All are strings, so swapped arguments still compile.
        /// </summary>
        Task AssignTriageToTeamAsync(string teamId, string triageId, string noteText);
        Task AssignTriageToUserAsync(string userId, string triageId, string noteText);

		Task RemoveConversationUserAssignmentAsync(string conversationId, string userId);
		Task RemoveConversationTeamAssignmentAsync(string conversationId, string teamId);
		/// <summary>
		/// The conversation id comes first here, unlike the triage assignment methods above.
		/// </summary>
		Task AssignConversationToTeamAsync(string conversationId, string teamId);
		Task AssignConversationToUserAsync(string conversationId, string userId);

		/// <summary>
		/// Whether the patient may answer is sent with the message. Attachments are passed as a
		/// list of strings.
		/// </summary>
		Task ReplyToTriagePatient(string triageId, string message, bool canReply, List<string> attachments);
        Task ToggleTriageDoneStatusAsync(string triageId);
        /// <summary>
        /// Returns a result object rather than throwing, so callers must check it.
        /// </summary>
        Task<ToggleFailedMessageResult> ToggleFailedMessageStatusAsync(string failedMessageId);
        Task<RetryFailedMessageResult> RetryFailedMessageAsync(string failedMessageId);
        Task UpdageTriageFlaggedStatus(string triageId, string flaggedStatus);

        Task DownloadAttachmentAsync(GetMessageAttachmentRequest request);
		Task DownloadFileAsync(GetMessageAttachmentRequestAsDownload request);

		Task<ConversationMessage> AddToPatientRecordAsync(PatientRecordMessageUpdateRequest request);
		Task AddPqToClinicalRecordAsync(string messageId);

		Task CancelScheduledMessageAsync(string conversationId);
		Task MarkCoversationAsReadAsync(string conversationId);

		Task ShowNewMessageDialog();
	}
}
