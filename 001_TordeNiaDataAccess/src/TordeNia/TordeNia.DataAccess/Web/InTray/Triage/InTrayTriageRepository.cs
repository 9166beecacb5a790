/*
 * Wraps the triage and conversation HTTP endpoints behind async methods, building each URL from
 * the EndPoints templates and delegating transport to the GetAsync, PostAsync, PutAsync and
 * DeleteAsync helpers of HttpRepositoryBase. Reads pass the raw response to
 * GetDataFromContentAsync for deserialization, while writes send a request object or multipart
 * body and ignore the response. Each write is wrapped in a try block that logs the exception
 * through Logger with the method name and then rethrows it, so callers still see the failure. The
 * list query is filtered twice, once on the server through query parameters and again locally by
 * status and type.
 */
using TordeNia.DataAccess.InTray.Conversation;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.BuddyCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.InTray.Triage
{
    /// <summary>
    /// Holds no state of its own beyond the logger, so every call builds its own URL and request
    /// body from its arguments.
    /// </summary>
    public class InTrayTriageRepository : HttpRepositoryBase, IInTrayTriageRepository
    {
        /// <summary>
        /// Token provider, endpoints and client factory go to the base class; only the logger
        /// factory is used here.
        /// </summary>
        public InTrayTriageRepository(ILoggedInTokenProvider tokenProvider, IEndPoints endPoints, IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = loggerFactory.GetLoggerFor<InTrayRepository>();
        }

        /// <summary>
        /// Overrides the base logger so the catch blocks below and any base logging share one
        /// instance.
        /// </summary>
        protected override IBuddyLogger Logger { get; }

        /// <summary>
        /// Sends the scope filter as its lowercased enum name, then hands the same dictionary to
        /// the list helper, which appends the remaining parameters to it.
        /// </summary>
        public async Task<IGetConversationsResponse>  GetTriageRequestsAsync(TriageStatusFilter statusFilter, TriageScopeFilter scopeFilter, TriageTypeFilter triageTypeFilter, int page, bool retryOnFail = false)
        {
            var queryParams = new Dictionary<string, string> { { "scopeFilter", scopeFilter.ToString().ToLower() } };
            return await GetTriageRequestListAsync(EndPoints.TriageRequestList, queryParams, statusFilter,triageTypeFilter, page, retryOnFail);
        }

        /// <summary>
        /// Builds the query string, fetches one page and filters it locally. Because keys are added
        /// with Dictionary.Add, a caller dictionary that already holds "page", "statusFilter" or
        /// "triageType" makes this throw ArgumentException before any request is sent.
        /// </summary>
        private async Task<IGetConversationsResponse> GetTriageRequestListAsync(string endpoint, Dictionary<string, string> queryParams, TriageStatusFilter statusFilter, TriageTypeFilter triageTypeFilter, int page, bool retryOnFail)
        {
            // Lets the helper accept a null dictionary; the public caller always passes one.
            queryParams ??= new Dictionary<string, string>();
            queryParams.Add("page", page.ToString());
            // Only Open maps to "open"; every other status value is sent as "closed".
            queryParams.Add("statusFilter", statusFilter == TriageStatusFilter.Open ? "open" : "closed");

            //Because i dont want to change the endpoint request cos its used in multiple places
            if (triageTypeFilter.ToString().ToLower() != "all")
            {
                if (triageTypeFilter.ToString().ToLower() != "secondopinion")
                {
                    queryParams.Add("triageType", triageTypeFilter.ToString().ToLower());
                }
            }
            
            
            // The inner await issues the GET; the outer one deserializes its content into a
            // GetTriageListResponse.
            var response = await GetDataFromContentAsync<GetTriageListResponse>(
                await GetAsync(endpoint, queryParams, retryOnFail));

            IEnumerable<IConversationSummary> triageItem;

            // The status filter is applied locally in both branches even though the server was
            // already asked for that status, so items with any other status are dropped.
            if (triageTypeFilter != TriageTypeFilter.All)
            {
                // Get() turns each list item into an IConversationSummary, and ToArray evaluates
                // the filter once so the result is not re-enumerated later.
                triageItem = response.Items.Where(i => i.Status == statusFilter).Where(i => i.Type == triageTypeFilter).Select(i => i.Get()).ToArray();

            }
            else
            {
               triageItem = response.Items.Where(i => i.Status == statusFilter).Select(i => i.Get()).ToArray();

            }
            // PageSize and PageCount are passed through from the server unchanged, so after local
            // filtering a page can hold fewer items than PageSize.
            var data = new GetConversationResponse(triageItem, response.PageSize, response.PageCount);
            return data;
        }

        /// <summary>
        /// Formats the triage id into the URL and issues a GET with no query parameters and no
        /// retry.
        /// </summary>
        public async Task<TriageDetailItem> GetTriageDetailAsync(string triageId)
        {
            var response = await GetDataFromContentAsync<TriageDetailItem>(
                await GetAsync(
                    string.Format(EndPoints.GetTriageDetails, triageId), null, false));
            
            return response;
        }

        public async Task ToggleTriageDoneStatusAsync(string triageId)
        {
            try
            {
                // Sends an empty string body; the response is not inspected, so only an exception
                // signals failure.
                var response = await PutAsync(string.Format(EndPoints.ToggleTriageDoneStatus, triageId), string.Empty);
            }
            catch (Exception ex)
            {
                // The message ends with "Reason: " and is passed to the logger together with the
                // exception.
                var message = string.Concat("ToggleTriageDoneStatusAsync failed for Triage: ", triageId, " Reason: ");

                Logger.Error(ex, message, nameof(ToggleTriageDoneStatusAsync));

                throw ex;
            }
        }

        public async Task UpdateTriageFlaggedStatus(string triageId, string flaggedStatus)
        {
            try
            {
                // The URL comes from a method on EndPoints; a null result is replaced by an empty
                // string, so the PUT then targets an empty path.
                var response = await PutAsync(EndPoints.UpdateTriageFlaggedStatus(triageId, flaggedStatus) ?? "", string.Empty);
            }
            catch (Exception ex)
            {
                var message = string.Concat("UpdateTriageFlaggedStatus failed for Status: ", flaggedStatus, " Triage: ", triageId, " Reason: ");

                Logger.Error(ex, message, nameof(UpdateTriageFlaggedStatus));

                throw ex;
            }
        }

        public async Task AddNoteAsync(string triageId, string note)
        {
            // The triage id travels both in the URL and in the request body.
            var request = new AddNoteRequest();

            request.TriageId = triageId;
            request.NoteText = note;

            try
            {
                var response = await PostAsync(string.Format(EndPoints.AddTriageNote, triageId), request);
            }
            catch (Exception ex)
            {
                var message = string.Concat("AddNoteAsync failed for Triage: ", triageId, " Reason: ");

                Logger.Error(ex, message, nameof(AddNoteAsync));

                throw ex;
            }
        }

        public async Task<TriageUsersAndTeams> GetUsersAndTeamsAsync(string triageId)
        {
            var response = await GetDataFromContentAsync<TriageUsersAndTeams>(
                await GetAsync(
                    string.Format(EndPoints.GetTriageUsersAndTeams, triageId), null, false));

            return response;
        }

        public async Task RemoveTriageUserAssignmentAsync(string triageId, string userId)
        {
            var request = new AssignTriageUserRequest();

            // Unescapes the ids for the body only; the URL is still formatted from the triageId
            // exactly as received.
            request.TriageId = Uri.UnescapeDataString(triageId);
            request.UserId = Uri.UnescapeDataString(userId);

            try
            {
                var response = await DeleteAsync(string.Format(EndPoints.RemoveTriageUserAssignment, triageId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Removal failed for User: ", userId, " Triage: ", triageId, " Reason: ");

                Logger.Error(ex, message, nameof(RemoveTriageUserAssignmentAsync));

                throw ex;
            }
        }

        public async Task RemoveTriageTeamAssignmentAsync(string triageId, string teamId)
        {
            var request = new AssignTriageTeamRequest();

            // Unlike the user variants, the team ids are placed in the body without unescaping.
            request.TriageId = triageId;
            request.TeamId = teamId;

            try
            {
                var response = await DeleteAsync(string.Format(EndPoints.RemoveTriageTeamAssignment, triageId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Removal failed for Team: ", teamId, " Triage: ", triageId, " Reason: ");

                Logger.Error(ex, message, nameof(RemoveTriageTeamAssignmentAsync));

                throw ex;
            }
        }

        public async Task AssignTriageToTeamAsync(string triageId, string teamId, string noteText)
        {
            var request = new AssignTriageTeamRequest();

            request.TriageId = triageId;
            request.TeamId = teamId;

            try
            {
                var response = await PostAsync(string.Format(EndPoints.AssignTriageToTeam, triageId), request);

 
            }
            catch (Exception ex)
            {
                var message = string.Concat("Assignment failed for Triage: ", triageId, " Team: ", teamId, " Reason: ");

                Logger.Error(ex, message, nameof(AssignTriageToTeamAsync));

                throw ex;
            }
        }

        public async Task AssignTriageToUserAsync(string triageId, string userId, string noteText)
        {
            // Same shape as the removal call above: unescaped ids in the body, raw triageId in the
            // URL, but sent as POST.
            var request = new AssignTriageUserRequest
            {
                TriageId = Uri.UnescapeDataString(triageId),
                UserId = Uri.UnescapeDataString(userId)
            };

            try
            {
                var response = await PostAsync(string.Format(EndPoints.AssignTriageToUser, triageId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Assignment failed for Triage: ", triageId, " User: ", userId, " Reason: ");

                Logger.Error(ex, message, nameof(AssignTriageToUserAsync));

                throw ex;
            }
        }

        public async Task RemoveConversationUserAssignmentAsync(string conversationId, string userId)
        {
            var request = new AssignConversationUserRequest();

            request.ConversationId = conversationId;
            // Conversation user and team ids are unescaped and parsed as integers. Parsing happens
            // before the try block, so a non-numeric id throws FormatException without being
            // logged.
            request.UserId = int.Parse(Uri.UnescapeDataString(userId));

            try
            {
                var response = await DeleteAsync(string.Format(EndPoints.RemoveConversationUserAssignment, conversationId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Removal failed for User: ", userId, " Conversation: ", conversationId, " Reason: ");

                Logger.Error(ex, message, nameof(RemoveConversationUserAssignmentAsync));

                // The conversation methods rethrow with a bare throw, unlike the triage methods
                // above, which rethrow the caught exception object.
                throw;
            }
        }

        public async Task RemoveConversationTeamAssignmentAsync(string conversationId, string teamId)
        {
            var request = new AssignConversationTeamRequest();

            request.ConversationId = conversationId;
            request.TeamId = int.Parse(Uri.UnescapeDataString(teamId));

            try
            {
                var response = await DeleteAsync(string.Format(EndPoints.RemoveConversationTeamAssignment, conversationId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Removal failed for Team: ", teamId, " Conversation: ", conversationId, " Reason: ");

                Logger.Error(ex, message, nameof(RemoveConversationTeamAssignmentAsync));

                throw;
            }
        }

        public async Task AssignConversationToTeamAsync(string conversationId, string teamId)
        {
            var request = new AssignConversationTeamRequest();

            request.ConversationId = conversationId;
            request.TeamId = int.Parse(Uri.UnescapeDataString(teamId));

            try
            {
                var response = await PostAsync(string.Format(EndPoints.AssignConversationToTeam, conversationId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Assignment failed for Conversation: ", conversationId, " Team: ", teamId, " Reason: ");

                Logger.Error(ex, message, nameof(AssignConversationToTeamAsync));

                throw;
            }
        }

        public async Task AssignConversationToUserAsync(string conversationId, string userId)
        {
            var request = new AssignConversationUserRequest();

            request.ConversationId = conversationId;
            request.UserId = int.Parse(Uri.UnescapeDataString(userId));

            try
            {
                var response = await PostAsync(string.Format(EndPoints.AssignConversationToUser, conversationId), request);
                
            }
            catch (Exception ex)
            {
                var message = string.Concat("Assignment failed for Conversation: ", conversationId, " User: ", userId, " Reason: ");

                Logger.Error(ex, message, nameof(AssignConversationToUserAsync));

                throw;
            }
        }

        /// <summary>
        /// Posts a multipart form with the triage id, message text, a "true"/"false" reply flag and
        /// one file part per attachment path. A null attachments list or a missing file throws
        /// inside the try, so it is logged and rethrown.
        /// </summary>
        public async Task ReplyToTriagePatient(string triageId, string message, bool replyRequested, List<string> attachments)
        {
            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(triageId), "triageIdEncoded");
                    content.Add(new StringContent(message), "messageEncoded");
                    content.Add(new StringContent(replyRequested ? "true" : "false"), "triageReplyRequested");

                    // The index gives each file part a distinct field name:
                    // triageAttachments[0].Value, triageAttachments[1].Value and so on.
                    int index = 0;
                    // Streams are kept in a list so they can be disposed after the POST has read
                    // them; disposing earlier would leave the multipart body unreadable.
                    List<FileStream> fileStreams = new List<FileStream>();
                    foreach (var attachment in attachments)
                    {
                        var fileStream = new FileStream(attachment, FileMode.Open, FileAccess.Read);
                        AddStreamContent(content, $"triageAttachments[{index}].Value", Path.GetFileName(attachment), fileStream);
                        index = index + 1;
                        fileStreams.Add(fileStream);
                    }

                    // The awaited POST reads the attachment streams while sending the multipart
                    // body.
                    var response = await PostAsync(string.Format(EndPoints.ReplyToTriagePatient, triageId), content);
                    fileStreams.ForEach(s => s.Dispose());
                }
            }
            catch (Exception ex)
            {
                var msg = "ReplyTriagePatientAttachments: ";
                Logger.Error(ex, msg, nameof(ReplyToTriagePatient));
                throw ex;
            }
        }

        /// <summary>
        /// Adds the stream as a file part with a hand-built Content-Disposition header rather than
        /// letting StreamContent produce one.
        /// </summary>
        private void AddStreamContent(MultipartContent content, string headerName, string fileName, Stream stream)
        {
            var fileContent = new StreamContent(stream);
            var utf8Encoding = Encoding.UTF8;

            // The header text, including the file name, is encoded as UTF-8 bytes.
            byte[] latin1Header = utf8Encoding.GetBytes(string.Concat("form-data; name=\"", headerName, "\"; filename=\"", fileName, "\""));
            // Each UTF-8 byte becomes one char in the range 0 to 255, so a header written out as
            // Latin-1 carries the original UTF-8 bytes. For example, "é" encodes to the bytes C3
            // A9 and becomes the two chars 'Ã' and '©'.
            string latinHeader = new string(latin1Header.Select(b => (char)b).ToArray());
            fileContent.Headers.Add("Content-Disposition", latinHeader);

            // The part is added without a name argument because the name and file name are already
            // in the custom header.
            content.Add(fileContent);
        }
    }
}
