using TordeNia.Common.Enums;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.ViewModels.InTray;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.DataAccess.File;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Common;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class InTrayOrchestrator : IInTrayOrchestrator
    {
        private readonly IInTrayRepository _inTrayRepository;
        private readonly IInTrayTriageRepository _inTrayTriageRepository;
        private readonly IInboxObserver _inboxObserver;
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IFileRepository _fileRepository;
        private readonly IBuddyState _buddyState;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;
        private readonly IBuddyLogger _logger;
        private readonly Func<ISendMessageViewModel> _sendMessageViewModelFactory;

        public InTrayOrchestrator(
            IInTrayRepository inTrayRepository,
            IInTrayTriageRepository inTrayTriageRepository,
            IInboxObserver inboxObserver,
            Func<ISendMessageViewModel> sendMessageViewModelFactory,
            IAttachmentRepository attachmentRepository,
            IFileRepository fileRepository,
            IBuddyState buddyState,
            IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter,
            IBuddyLoggerFactory loggerFactory)
        {
            _sendMessageViewModelFactory = sendMessageViewModelFactory;
            _logger = loggerFactory.GetLoggerFor<InTrayOrchestrator>();

            _inTrayRepository = inTrayRepository;
            _inTrayTriageRepository = inTrayTriageRepository;
            _inboxObserver = inboxObserver;
            _attachmentRepository = attachmentRepository;
            _fileRepository = fileRepository;
            _buddyState = buddyState;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;
        }

        public async Task<Conversation> GetConversationDetailAsync(string conversationId)
        {
            try
            {
                return await _inTrayRepository.GetConversationDetailAsync(conversationId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to get conversation {conversationId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task<Conversation> GetConversationDetailByOutgoingIdAsync(string outgoingId)
        {
            try
            {
                return await _inTrayRepository.GetConversationDetailByOutgoingIdAsync(outgoingId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to get conversation by outgoing id {outgoingId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task<TriageDetailItem> GetTriageConversationDetailAsync(string conversationId)
        {
            try
            {
                return await _inTrayTriageRepository.GetTriageDetailAsync(conversationId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to get triage request {conversationId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task ToggleTriageDoneStatusAsync(string triageId)
        {
            try
            {
                await _inTrayTriageRepository.ToggleTriageDoneStatusAsync(triageId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to toggle done status for triage item {triageId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task<ToggleFailedMessageResult> ToggleFailedMessageStatusAsync(string failedMessageId)
        {
            try
            {
                var response = await _inTrayRepository.ToggleFailedMessageStatusAsync(failedMessageId);

                return response;
            }
            catch (Exception ex)
            {
                var message = $"Unable to toggle done status for failed message with id {failedMessageId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task<RetryFailedMessageResult> RetryFailedMessageAsync(string failedMessageId)
        {
            var response = await _inTrayRepository.RetryFailedMessageAsync(failedMessageId);

            return response;
        }

        public async Task UpdageTriageFlaggedStatus(string triageId, string flaggedStatus)
        {
            try
            {
                await _inTrayTriageRepository.UpdateTriageFlaggedStatus(triageId, flaggedStatus);
            }
            catch (Exception ex)
            {
                var message = $"Unable to update flagged status for triage item {triageId}";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        public async Task UpdateConversationStatusAsync(string conversationId, ConversationStatus status)
        {
            await _inTrayRepository.UpdateConversationStatusAsync(conversationId, status);
        }

        public Task CompleteConversationAsync(string conversationId)
        {
            return UpdateConversationStatusAsync(conversationId, ConversationStatus.Closed);
        }

        public Task UnCompleteConversationAsync(string conversationId)
        {
            return UpdateConversationStatusAsync(conversationId, ConversationStatus.Reopened);
        }

        public Task<IGetConversationsResponse> GetConversations(ConversationFilter filter, ConversationStatusFilter statusFilter, TriageTypeFilter triageTypeFilter, int page, bool hideSentAndScheduled, ConversationExtendedFilter extendedFilter)
        {
            var isClosedList = statusFilter == ConversationStatusFilter.Closed;

            switch (filter)
            {
                case ConversationFilter.TriageRequests:
                    return GetTriageRequestsAsync(isClosedList ? TriageStatusFilter.Done : TriageStatusFilter.Open, TriageScopeFilter.All, triageTypeFilter, page);
                case ConversationFilter.FailedMessages:
                    return GetFailedMessagesAsync(isClosedList ? FailedMessageStatusFilter.Done : FailedMessageStatusFilter.Open, page);
                case ConversationFilter.MyReplies:
                    return GetCliniciansConversationsAsync(statusFilter, extendedFilter, page);
                case ConversationFilter.PatientQuestionnaires:
                    return GetAllConversationsAsync(statusFilter, ConversationTypeFilter.PatientQuestionnaires, extendedFilter, page);
                case ConversationFilter.CurrentPatientReplies:
                    return GetCurrentPatientConversationsAsync(statusFilter, extendedFilter, page);
                default:
                    return GetAllConversationsAsync(statusFilter, hideSentAndScheduled ? ConversationTypeFilter.Messages : ConversationTypeFilter.All, extendedFilter, page);
            }
        }

        private async Task<IGetConversationsResponse> GetCurrentPatientConversationsAsync(ConversationStatusFilter statusFilter, ConversationExtendedFilter extendedFilter, int page)
        {
            var response = await GetAllConversationsAsync(statusFilter, ConversationTypeFilter.All, extendedFilter, 1);
            var conversations = response.Conversations.ToList();
            for (var next = 2; next <= response.PageCount; next++)
            {
                conversations.AddRange((await GetAllConversationsAsync(statusFilter, ConversationTypeFilter.All, extendedFilter, next)).Conversations);
            }

            var patientId = _buddyState.CurrentPatient?.PatientId;
            var patientConversations = conversations.Where(c => ((ConversationSummary)c).PatientConnectId == patientId).ToList();

            return new GetConversationResponse(patientConversations.Skip((page - 1) * response.PageSize).Take(response.PageSize), response.PageSize, (patientConversations.Count + response.PageSize - 1) / response.PageSize);
        }

        public Task<int> UnreadMessageCount()
        {
            return Task.FromResult(_inboxObserver.UnreadCount);
        }

        public async Task ShowNewMessageDialog()
        {
            var viewModel = _sendMessageViewModelFactory();
            await viewModel.InitializeAsync();

            var view = new SendMessageView(viewModel);

            var window = new SlimWindow(view);

            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Title = viewModel.WindowTitle;
            window.ShowInTaskbar = false;
            window.Topmost = true;
            window.Closed += (s, args) => viewModel.Dispose();

            window.Show();
        }

        public async Task<IGetConversationsResponse> GetAllConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationTypeFilter conversationTypeFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page)
        {
            return await _inTrayRepository.GetAllConversationsAsync(
                statusFilter,
                conversationTypeFilter,
                conversationExtendedFilter,
                page);
        }

        public Task<IGetConversationsResponse> GetCliniciansConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page)
        {
            return _inTrayRepository.GetCliniciansConversationsAsync(
                statusFilter,
                conversationExtendedFilter,
                page);
        }

        public Task<IGetConversationsResponse> GetTriageRequestsAsync(
            TriageStatusFilter statusFilter,
            TriageScopeFilter scopeFilter,
            TriageTypeFilter triageTypeFilter,
            int page)
        {
            const bool onlyMyDelegatedRequests = false;

            return _inTrayTriageRepository.GetTriageRequestsAsync(statusFilter, scopeFilter, triageTypeFilter, page, onlyMyDelegatedRequests);
        }

        public async Task AddTriageNoteAsync(string triageId, string note)
        {
            await _inTrayTriageRepository.AddNoteAsync(triageId, note);
        }

        public async Task<TriageUsersAndTeams> GetTriageUsersAndTeams(string triageId)
        {
            return await _inTrayTriageRepository.GetUsersAndTeamsAsync(triageId);
        }

        public async Task RemoveTriageTeamAssignmentAsync(string triageId, string teamId)
        {
            await _inTrayTriageRepository.RemoveTriageTeamAssignmentAsync(triageId, teamId);
        }

        public async Task RemoveTriageUserAssignmentAsync(string triageId, string userId)
        {
            await _inTrayTriageRepository.RemoveTriageUserAssignmentAsync(triageId, userId);
        }

        public async Task AssignTriageToTeamAsync(string triageId, string teamId, string noteText)
        {
            await _inTrayTriageRepository.AssignTriageToTeamAsync(triageId, teamId, noteText);
        }

        public async Task AssignTriageToUserAsync(string triageId, string userId, string noteText)
        {
            await _inTrayTriageRepository.AssignTriageToUserAsync(triageId, userId, noteText);
        }

        public async Task RemoveConversationTeamAssignmentAsync(string conversationId, string teamId)
        {
            await _inTrayTriageRepository.RemoveConversationTeamAssignmentAsync(conversationId, teamId);
        }

        public async Task RemoveConversationUserAssignmentAsync(string conversationId, string userId)
        {
            await _inTrayTriageRepository.RemoveConversationUserAssignmentAsync(conversationId, userId);
        }

        public async Task AssignConversationToTeamAsync(string conversationId, string teamId)
        {
            await _inTrayTriageRepository.AssignConversationToTeamAsync(conversationId, teamId);
        }

        public async Task AssignConversationToUserAsync(string conversationId, string userId)
        {
            await _inTrayTriageRepository.AssignConversationToUserAsync(conversationId, userId);
        }

        public async Task<IGetConversationsResponse> GetFailedMessagesAsync(FailedMessageStatusFilter statusFilter, int page)
        {
            return await _inTrayRepository.GetFailedMessagesAsync(statusFilter, page);
        }

        public async Task ReplyToTriagePatient(string triageId, string message, bool canReply, List<string> attachments)
        {
            await _inTrayTriageRepository.ReplyToTriagePatient(triageId, message, canReply, attachments);
        }

        public async Task DownloadAttachmentAsync(GetMessageAttachmentRequest request)
        {
            await _attachmentRepository.DownloadAttachmentAsync(request);
        }

        public async Task DownloadFileAsync(GetMessageAttachmentRequestAsDownload request)
        {
            await _attachmentRepository.DownloadAttachmentAsync(new GetMessageAttachmentRequest(request.AttachmentName, request.Id, null, null));
        }

        public async Task<ConversationMessage> AddToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            var messageId = request.GetLatestPatientReply().Id;
            _logger.Info($"Adding message {messageId} to patient record, has attachments: {request.IncludeAttachments}");

            _buddyState.ClinicalSystem.AssertCanAddClinicalRecord();

            var clinicalSystemRequest = await GetAddMessageToPatientRecordRequestAsync(request);

            var result = await MarkMessageAsAddingToClinicalSystemAsync(request);

            _clinicalSystemBackgroundWriter.Enqueue(messageId, null, false, clinicalSystemRequest.PatientContactChannel, clinicalSystemRequest, _buddyState.CurrentUser.PracticeId);

            return result;
        }

        public async Task AddPqToClinicalRecordAsync(
            string messageId)
        {
            await _inTrayRepository.AddPqToClinicalRecordAsync(
               messageId
            );
        }

        public async Task CancelScheduledMessageAsync(string conversationId)
        {
            await _inTrayRepository.CancelScheduledMessageAsync(conversationId);
        }

        private async Task<ConversationMessage> MarkMessageAsAddingToClinicalSystemAsync(
            PatientRecordMessageUpdateRequest request)
        {
            var messageId = request.GetLatestPatientReply().Id;

            try
            {
                return await _inTrayRepository.MarkMessageAsAddingToPatientRecordAsync(messageId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to mark message {messageId} as LOADING_TO_RECORD";
                _logger.Error(ex, message);
                throw;
            }
        }

        private async Task<ConversationMessage> MarkMessageAsAddedToPatientRecordAsync(
            PatientRecordMessageUpdateRequest request)
        {
            var messageId = request.GetLatestPatientReply().Id;

            try
            {
                return await _inTrayRepository.MarkMessageAsAddedToPatientRecordAsync(messageId);
            }
            catch (Exception ex)
            {
                var message = $"Unable to mark message {messageId} as ADDED_TO_RECORD";
                _logger.Error(ex, message);
                throw new InTrayException(message, ex);
            }
        }

        private async Task<Exception?> RollbackAddingMessageAsync(PatientRecordMessageUpdateRequest request)
        {
            var messageId = request.GetLatestPatientReply().Id;

            try
            {
                _logger.Warn($"Rolling back adding message {messageId} to patient record");

                await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);

                return null;
            }
            catch (Exception ex)
            {
                var message = $"Unable to roll back adding message {messageId} to patient record";
                _logger.Error(ex, message);

                return new InTrayException(message, ex);
            }
        }

        private async Task<bool> AddMessageToClinicalRecordAsync(
            PatientRecordMessageUpdateRequest request,
            ClinicalSystemUpdateRequest clinicalSystemRequest)
        {
            var messageId = request.GetLatestPatientReply().Id;

            try
            {
                var success = await _buddyState.ClinicalSystem.TryAddToClinicalRecordAsync(clinicalSystemRequest);

                _logger.Info($"Added message {messageId} to the clinical record");

                return success;
            }
            catch (Exception ex)
            {
                var message = $"Unable to add message {messageId} to patient record";

                _logger.Error(ex, message);

                var exception = await RollbackAddingMessageAsync(request) ?? new InTrayException(message, ex);

                throw exception;
            }
        }

        private async Task<ClinicalSystemUpdateRequest> GetAddMessageToPatientRecordRequestAsync(
            PatientRecordMessageUpdateRequest request)
        {
            var message = request.GetLatestPatientReply();
            var attachments = request.IncludeAttachments
                                  ? await GetAttachmentsAsync(message, request.PatientMyGpId)
                                  : [];

            var consultationDescription = GetConsultationText(request.GetOriginalClinicalMessage(), message);
            var isFromPatient = MessageAuthorTypeFactory.IsPatient(message.AuthorType);

            var clinicalSystemRequest = new ClinicalSystemUpdateRequest(
                request.PatientClinicalSystemId,
                message.SentViaChannel == "email" ? PatientContactChannel.Email : PatientContactChannel.SMS,
                consultationDescription,
                messageId: message.Id,
                attachments: attachments,
                isOutgoing: !isFromPatient,
                isPatientReply: isFromPatient,
                isToClinician: false,
                additionalCode: null);

            return clinicalSystemRequest;
        }

        private string GetConsultationText(IConversationMessageSource original, IConversationMessageSource reply)
        {
            var originalSentTime = original.CreatedAt.ToLocalTime();
            var replySentTime = reply.CreatedAt.ToLocalTime();

            var message = new StringBuilder()
                         .AppendLine($"<SPAN class=\"author\">{GetAuthorFullName(original)}</SPAN> {originalSentTime:dd MMM yyyy} {originalSentTime:hh:mm tt}")
                         .AppendLine(original.MessageText)
                         .AppendLine("<hr>")
                         .AppendLine($"<SPAN class=\"author\">{GetAuthorFullName(reply)}</SPAN> {replySentTime:dd MMM yyyy} {replySentTime:hh:mm tt}")
                         .AppendLine(reply.MessageText);

            return message.ToString();
        }

        private string GetAuthorFullName(IConversationMessageSource message)
        {
            var authorParts = new[]
            {
                message.AuthorFirstName,
                " ",
                message.AuthorLastName,
                " ",
                FormatSenderLine(message)
            };

            return string.Concat(authorParts);
        }

        private async Task<IEnumerable<AttachmentUploadRecord>> GetAttachmentsAsync(
            IConversationMessageSource message,
            string patientMyGpId)
        {
            ConcurrentBag<(string File, string Id)> bag = [];

            await Task.WhenAll(
                message.Attachments
                       .Where(x => !x.IsExpired)
                       .Select(async source =>
                       {
                           var attach = await GetAttachmentPathAsync(source, message.Id, patientMyGpId);

                           bag.Add(attach);
                       })
            );

            var attachmentUploadRecords = bag.OrderBy(b => b.Id)
                                             .Select(a => new AttachmentUploadRecord(
                                                 Path.GetFileName(a.File),
                                                 a.File
                                             ));

            return attachmentUploadRecords;
        }

        private async Task<(string File, string Id)> GetAttachmentPathAsync(
            AttachmentSource source,
            string messageId,
            string patientId)
        {
            var requestDTO = new GetMessageAttachmentRequest(source.FileName!, source.Id!, messageId, patientId);

            var file = await _attachmentRepository.GetAttachmentPathAsync(requestDTO);

            return (file, source.Id!);
        }

        public async Task MarkCoversationAsReadAsync(string conversationId)
        {
            await _inTrayRepository.MarkCoversationAsReadAsync(conversationId);
        }

        private static string FormatSenderLine(IConversationMessageSource message)
        {
            return !string.IsNullOrWhiteSpace(message.AuthorTitle)
                       ? $" ({message.AuthorTitle})"
                       : string.Empty;
        }
    }
}
