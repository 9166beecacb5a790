/*
 * Builds the in-tray's HTTP calls to the backend and turns the answers into the widget's
 * conversation and message types. Conversation lists are filtered through query parameters.
 * GetConversationsQuery sets the page, status, read state, assignee and questionnaire template,
 * and each public list method adds its own type or scope before GetConversationsAsync fetches and
 * maps the page. Failed messages come back as the same response type as conversations. Changes go
 * out as PUT, POST or DELETE through the base class, and the three filing-status calls share one
 * PUT that returns the updated message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.Http;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class InTrayRepository : HttpRepositoryBase, IInTrayRepository
    {
        public InTrayRepository(ILoggedInTokenProvider tokenProvider, IEndPoints endPoints, IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = loggerFactory.GetLoggerFor<InTrayRepository>();
        }

        /// <summary>
        /// Overrides the base class's logger with one named for this repository.
        /// </summary>
        protected override IBuddyLogger Logger { get; }

        public async Task<IGetConversationsResponse> GetAllConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationTypeFilter conversationTypeFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page)
        {
            // Page, status, read state, assignee and template come from the shared builder, and
            // only the type is added here. Any type filter other than Messages or
            // PatientQuestionnaires sends no type parameter.
            var queryParams = GetConversationsQuery(statusFilter, conversationExtendedFilter, page);
            queryParams.AddIfNotNull(GetTypeParameter(conversationTypeFilter));

            return await GetConversationsAsync(queryParams);
        }

        public async Task<IGetConversationsResponse> GetCliniciansConversationsAsync(
            ConversationStatusFilter statusFilter,
            ConversationExtendedFilter conversationExtendedFilter,
            int page)
        {
            var queryParams = GetConversationsQuery(statusFilter, conversationExtendedFilter, page);
            // Scope takes the place of the type parameter: this list is asked for with
            // scope=clinician and never with a type.
            queryParams.Add("scope", "clinician");

            return await GetConversationsAsync(queryParams);
        }

        public async Task<Conversation> GetConversationDetailAsync(string conversationId)
        {
            // EndPoints.GetConversation is a format string with the conversation id in its first
            // placeholder. CancelScheduledMessageAsync uses the same endpoint.
            return await GetConversationAsync(string.Format(EndPoints.GetConversation, conversationId));
        }

        public async Task<Conversation> GetConversationDetailByOutgoingIdAsync(string outgoingId)
        {
            // Here EndPoints itself puts the outgoing id into the URL, rather than string.Format.
            return await GetConversationAsync(EndPoints.GetConversationByOutgoingId(outgoingId));
        }

        public async Task<UnreadMessagesResponse> GetUnreadMessagesAsync()
        {
            return await GetDataFromContentAsync<UnreadMessagesResponse>(await GetAsync(EndPoints.UnreadMessages));
        }

        public async Task<IGetConversationsResponse> GetFailedMessagesAsync(FailedMessageStatusFilter statusFilter, int page)
        {
            // Unlike the conversation lists, both parameters are always sent. Every filter value
            // goes out as a status: its enum name in lower case.
            var queryParams = new Dictionary<string, string>
            {
                { "page", page.ToString() },
                { "status", statusFilter.ToString().ToLower() }
            };

            var response = await GetDataFromContentAsync<GetFailedMessagesResponse>(
                await GetAsync(EndPoints.GetFailedMessages, queryParams));

            // Each item is mapped with its Get into the same response type the conversation lists
            // use, keeping the reply's page size and page count.
            return new GetConversationResponse(response.Items.Select(i => i.Get()), response.PageSize, response.PageCount);
        }

        public async Task UpdateConversationStatusAsync(string selectedConversationConversationId, ConversationStatus status)
        {
            // InTrayRequestHelper builds the body for the new status, and nothing is read back
            // from the reply.
            await PutAsync(
                string.Format(EndPoints.PutConversationEndPoint, selectedConversationConversationId),
                InTrayRequestHelper.GetRequestForStatus(status));
        }

        public async Task<ConversationMessage> MarkMessageAsAddingToPatientRecordAsync(string messageId)
        {
            // The three filing calls differ only in the request body InTrayRequestHelper builds.
            // Each returns the message as the backend sends it back after the change.
            return await UpdateMessageFilingStatusAsync(messageId, InTrayRequestHelper.GetRequestForAddingToPatientRecord());
        }

        public async Task<ConversationMessage> MarkMessageAsAddedToPatientRecordAsync(string messageId)
        {
            return await UpdateMessageFilingStatusAsync(messageId, InTrayRequestHelper.GetRequestForAddedToPatientRecord());
        }

        public async Task<ConversationMessage> MarkMessageAsNotFiledToPatientRecordAsync(string messageId)
        {
            return await UpdateMessageFilingStatusAsync(messageId, InTrayRequestHelper.GetRequestForNotFiledToPatientRecord());
        }

        public async Task AddPqToClinicalRecordAsync(string messageId)
        {
            // The body is an anonymous object whose one member, messageId, carries the id.
            await PostAsync(EndPoints.SavePqToClinicalSystem, new { messageId });
        }

        public async Task CancelScheduledMessageAsync(string conversationId)
        {
            // A scheduled message is cancelled by deleting its conversation, with an empty body,
            // on the same endpoint used to read it.
            await DeleteAsync(string.Format(EndPoints.GetConversation, conversationId), CreateHttpContent(string.Empty));
        }

        public async Task MarkCoversationAsReadAsync(string conversationId)
        {
            // The conversation id goes both into the URL and into the request body.
            var request = new MarkMessageReadRequest { ConversationUuid = conversationId };

            await PostAsync(string.Format(EndPoints.MarkCoversationRead, conversationId), request);
        }

        public async Task<ToggleFailedMessageResult> ToggleFailedMessageStatusAsync(string failedMessageId)
        {
            // Nothing here catches a failed PUT, so the error reaches the caller. The result only
            // tells that the call returned.
            await PutAsync(EndPoints.ToggleFailedMessageStatus(failedMessageId), string.Empty);

            return new ToggleFailedMessageResult { Succeeded = true };
        }

        public async Task<RetryFailedMessageResult> RetryFailedMessageAsync(string failedMessageId)
        {
            // Only an exception whose inner exception is a ConnectException becomes a failed
            // result. Its ErrorCode is the backend's error code, not its text. Any other exception
            // reaches the caller.
            try
            {
                await PostAsync(EndPoints.RetryFailedMessage(failedMessageId), string.Empty);

                return new RetryFailedMessageResult { Succeeded = true };
            }
            catch (Exception ex) when (ex.InnerException is ConnectException connectException)
            {
                // the backend refused to send it again: the code tells the user why
                return new RetryFailedMessageResult { Succeeded = false, ErrorCode = connectException.ErrorMessage };
            }
        }

        private static Dictionary<string, string> GetConversationsQuery(
            ConversationStatusFilter statusFilter,
            ConversationExtendedFilter extendedFilter,
            int page)
        {
            // Shared start of every conversation-list query. Example: status AllReplies, a filter
            // with both read flags true, UserIdFilter "u1" and PQTypeFilter 0 give only page and
            // assignedTo=u1.
            var queryParams = new Dictionary<string, string> { { "page", page.ToString() } };
            queryParams.AddIfNotNull(GetStatusParameter(statusFilter));
            queryParams.AddIfNotNull(GetReadParameter(extendedFilter));

            if (!string.IsNullOrEmpty(extendedFilter?.UserIdFilter))
            {
                queryParams.Add("assignedTo", extendedFilter.UserIdFilter);
            }

            // With a null filter the lifted comparison is false, so no pqTemplateId is sent. A
            // value of zero or less sends none either.
            if (extendedFilter?.PQTypeFilter > 0)
            {
                queryParams.Add("pqTemplateId", extendedFilter.PQTypeFilter.ToString());
            }

            return queryParams;
        }

        // all replies: no status asked for
        private static (string, string)? GetStatusParameter(ConversationStatusFilter statusFilter)
        {
            // Any other status goes out as its enum name in lower case.
            return statusFilter == ConversationStatusFilter.AllReplies
                ? ((string, string)?)null
                : ("status", statusFilter.ToString().ToLower());
        }

        private static (string, string)? GetTypeParameter(ConversationTypeFilter typeFilter)
        {
            switch (typeFilter)
            {
                case ConversationTypeFilter.Messages:
                    return ("type", "message");
                case ConversationTypeFilter.PatientQuestionnaires:
                    return ("type", "questionnaire");
                default:
                    return null;
            }
        }

        // read or unread only when one of the two is left out
        private static (string, string)? GetReadParameter(ConversationExtendedFilter extendedFilter)
        {
            // Example: read true and unread false give isRead=true; read false and unread true
            // give isRead=false; two equal flags, or no filter, give no parameter.
            if (extendedFilter == null || extendedFilter.IncludeReadConversations == extendedFilter.IncludeUnreadConversations)
            {
                return null;
            }

            return ("isRead", extendedFilter.IncludeReadConversations ? "true" : "false");
        }

        private async Task<IGetConversationsResponse> GetConversationsAsync(Dictionary<string, string> queryParams)
        {
            // Reads the page as GetInTrayResponse and maps each item with its Get into the shared
            // response type.
            var response = await GetDataFromContentAsync<GetInTrayResponse>(await GetAsync(EndPoints.Conversations, queryParams));

            return new GetConversationResponse(response.Items.Select(i => i.Get()), response.PageSize, response.PageCount);
        }

        private async Task<Conversation> GetConversationAsync(string endPoint)
        {
            // The reply is read as a ConversationFactory, and its Get builds the Conversation.
            var response = await GetDataFromContentAsync<ConversationFactory>(await GetAsync(endPoint));

            return response.Get();
        }

        private async Task<ConversationMessage> UpdateMessageFilingStatusAsync(string messageId, string request)
        {
            // The request is a string body that InTrayRequestHelper has already built. The reply
            // is read as ConversationMessageSource before it is wrapped.
            var response = await GetDataFromContentAsync<ConversationMessageSource>(
                await PutAsync(EndPoints.GetUpdatePatientMessageStatusUrl(messageId), request));

            return new ConversationMessage(response);
        }
    }
}
