/*
 * Declares the triage contract: paged triage request lists, triage detail, notes, user and team
 * assignment, replies to the patient, and done and flagged status. Assignment comes in two
 * parallel sets, one keyed by triage id and one by conversation id. Only the triage-keyed assign
 * methods take note text.
 */
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.InTray.Triage
{
    public interface IInTrayTriageRepository
    {
        /// <summary>
        /// retryOnFail defaults to false, so a caller must pass true to ask for retrying.
        /// </summary>
        Task<IGetConversationsResponse> GetTriageRequestsAsync(
            TriageStatusFilter statusFilter,
            TriageScopeFilter scopeFilter,
            TriageTypeFilter triageTypeFilter,
            int page,
            bool retryOnFail = false);

        Task<TriageDetailItem> GetTriageDetailAsync(string conversationId);
        Task AddNoteAsync(string conversationId, string note);
        Task<TriageUsersAndTeams> GetUsersAndTeamsAsync(string triageId);
        Task RemoveTriageUserAssignmentAsync(string triageId, string userId);
        Task RemoveTriageTeamAssignmentAsync(string triageId, string teamId);
        Task AssignTriageToTeamAsync(string triageId, string teamId, string noteText);
        Task AssignTriageToUserAsync(string triageId, string userId, string noteText);

        /// <summary>
        /// These four mirror the triage assignment methods above but are keyed by conversation id
        /// and carry no note.
        /// </summary>
        Task RemoveConversationUserAssignmentAsync(string conversationId, string userId);
        Task RemoveConversationTeamAssignmentAsync(string conversationId, string teamId);
        Task AssignConversationToTeamAsync(string conversationId, string teamId);
        Task AssignConversationToUserAsync(string conversationId, string userId);

        /// <summary>
        /// ReplyToTriagePatient and UpdateTriageFlaggedStatus return Task even without the Async
        /// suffix, so they still need awaiting.
        /// </summary>
        Task ReplyToTriagePatient(string triageId, string message, bool canReply, List<string> attachments);
        Task ToggleTriageDoneStatusAsync(string triageId);
        /// <summary>
        /// The flagged status is passed as a plain string, not an enum.
        /// </summary>
        Task UpdateTriageFlaggedStatus(string triageId, string flaggedStatus);
    }
}
