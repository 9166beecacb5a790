using System.Net.Http.Headers;

namespace TordeNia.Widget.DataAccess
{
    public class EndPoints : IEndPoints
    {
        private readonly ISettingsProvider _settingsProvider;

        public string DeleteAuthToken { get; } = "api/sessions";
        public string MarkMessageReady { get; } = "api/sessions/{0}/mark-ready";
        public string MarkClinicianMessageReady { get; } = "api/clinician-email/{0}/mark-ready";
        public string SaveToClinicalSystem { get; } = "api/sessions/{0}/save-message";
        public string MarkMessageAsReadCoded { get; } = "api/sessions/{0}";
        public string SaveSelfbookToClinicalSystem { get; } = "api/sessions/{0}/save-selfbook";
        public string SendClinicianToClinicianMessage { get; } = "api/clinician-email";
        public string UploadAttachment { get; } = "api/attachments";
        public string UploadAttachmentForClinicianEmail { get; } = "api/attachments/{0}/clinician-emails";
        public string Templates { get; } = "api/templates";
        public string TemplateImport { get; } = "api/templates/import";
        public string PqTemplates { get; } = "api/clinical-questionnaire-templates";
        public string PqViewerRoot { get; } = "/viewer/questionnaire";
        public string CodedTerms { get; } = "api/coded-terms";
        public string ListContacts { get; } = "api/contacts/list";
        public string EmailSupport { get; } = "api/support-requests";
        public string MarkCoversationRead { get; } = "api/conversations/{0}/read";
        public string UnreadMessages { get; } = "api/conversations/unread";
        public string ExcludeSending { get; } = "api/conversations/{0}/exclude";

        // Selfbook 
        public string SearchPatients { get; } = "api/patients/{0}";
        public string SelfbookSlotTypes { get; } = "api/selfbook-slot-types";
        public string SelfbookSlotStaff(string slotTypeId) => $"api/selfbook-slot-types/{slotTypeId}/staff";
        public string DownloadFile(string attachmentId) => $"api/attachments/{attachmentId}/download";

        public string GetGreetingsAndSignatures { get; } = "api/greetings-and-signatures";
        public string AddGreeting { get; } = "api/greetings";
        public string UpdateGreeting(string greetingId) => $"api/greetings/{greetingId}";
        public string DeleteGreeting(string greetingId) => $"api/greetings/{greetingId}";
        public string AddSignature { get; } = "api/signatures";
        public string UpdateSignature(string signatureId) => $"api/signatures/{signatureId}";
        public string DeleteSignature(string signatureId) => $"api/signatures/{signatureId}";

        public string ImproveMessageWithAI { get; } = "api/ai/improve-patient-message";
        public string CreatePatientCareSummary { get; } = "api/ai/create-patient-care-summary";
        public string RetrievePatientCareSummary { get; } = "api/ai/retrieve-patient-care-summary";

        public string TemplateCategories { get; } = "api/template-categories";
        public string CampaignTemplates { get; } = "api/templates/campaigns";

        public EndPoints(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public string AuthToken
        {
            get { return "api/sessions"; }
        }

        public string SendMessage
        {
            get { return "api/sessions"; }
        }

        public string SendSelfbookMessage
        {
            get { return "api/selfbook/{0}/bookings"; }
        }
        public string ConnectHost
        {
            get { return _settingsProvider.ConnectHost; }
        }

        public string NHSApiHost
        {
            get { return _settingsProvider.NHSApiHost; }
        }
        public string NHSContentApiKey { get; private set; }

        public string NHSPublicHost
        {
            get { return _settingsProvider.NHSPublicHost; }
        }

        public string CreateVideoSession
        {
            get { return "api/video"; }
        }
        public string CreateInstantVideoSession
        {
            get { return "api/instant-vc/start"; }
        }

        public string GetVideoInviteTemplate
        {
            get { return "api/settings/video-invites/template"; }
        }

        public string GetLoggerConfig
        {
            get { return "api/settings/logger-config/mpb"; }
        }

        public string TokenHeaderKey
        {
            get
            {
                return "Authorization";
            }
        }

        public string ApiKeyHeaderKey
        {
            get
            {
                return "x-api-key";
            }
        }
        public string AwsApiKey { get; private set; }
        public MediaTypeWithQualityHeaderValue AwsAcceptedContent
        {
            get
            {
                return new MediaTypeWithQualityHeaderValue("application/json");
            }
        }

        public string Conversations
        {
            get { return "api/conversations"; }
        }

        public string GetConversation
        {
            get { return "api/conversations/{0}"; }
        }

        public string GetConversationByOutgoingId(string outgoingId)
        {
            return string.Format("api/conversations/outgoing/{0}", outgoingId);
        }

        public string GetFailedMessages
        {
            get { return "api/failed-messages"; }
        }

        public string PutConversationEndPoint
        {
            get { return "api/conversations/{0}/assignment"; }
        }

        public string RemoveConversationTeamAssignment
        {
            get { return "api/conversations/{0}/team"; }
        }
        public string RemoveConversationUserAssignment
        {
            get { return "api/conversations/{0}/user"; }
        }
        public string AssignConversationToUser
        {
            get { return "api/conversations/{0}/user"; }
        }

        public string AssignConversationToTeam
        {
            get { return "api/conversations/{0}/team"; }
        }

        public string InstallersEndpoint
        {
            get { return "connect/api/installers"; }
        }


        public string TriageRequestList
        {
            get { return "api/triage"; }
        }

        public string GetTriageDetails
        {
            get { return "api/triage/{0}"; }
        }

        public string AddTriageNote
        {
            get { return "api/triage/{0}/notes"; }
        }

        public string RemoveTriageTeamAssignment
        {
            get { return "api/triage/{0}/team"; }
        }

        public string RemoveTriageUserAssignment
        {
            get { return "api/triage/{0}/user"; }
        }

        public string AssignTriageToUser
        {
            get { return "api/triage/{0}/user"; }
        }

        public string AssignTriageToTeam
        {
            get { return "api/triage/{0}/team"; }
        }

        public string GetTriageUsersAndTeams
        {
            get { return "/api/triage/{0}/assignments"; }
        }


        public string GetUsersAndTeams
        {
            get { return "api/conversations/assignments"; }
        }

        public string ReplyToTriagePatient
        {
            get { return "/api/triage/{0}/reply"; }
        }


        public string ToggleTriageDoneStatus
        {
            get { return "/api/triage/{0}/done-status"; }
        }

        public string UpdateTriageFlaggedStatus(string triageId, string flaggedStatus)
        {
            return $"/api/triage/{triageId}/flag-status?flagStatus={flaggedStatus}";
        }

        public string ToggleFailedMessageStatus(string failedMessageId)
        {
            return $"/api/failed-messages/{failedMessageId}/done-status";
        }
        public string RetryFailedMessage(string failedMessageId)
        {
            return $"/api/failed-messages/{failedMessageId}/retry";
        }

        public string GetInstallerDownloadEndpoint(string installerId)
        {
            return $"/connect/api/installers/{installerId}/download";
        }

        public string GetAttachmentDownloadEndpoint(string attachmentId)
        {
            return $"/api/attachments/{attachmentId}/download";
        }
        public string GetUpdatePatientMessageStatusUrl(string messageId)
        {
            return $"{PutConversationEndPoint}/messages/{messageId}/status";
        }
        public string SavePqToClinicalSystem
        {
            get { return "/api/clinical-questionnaire-responses"; }
        }

        public string FindContact(string contact)
        {
            return $"api/contacts/ods-code/{contact}";
        }

        public void SetAwsApiKey(string apiKey)
        {
            AwsApiKey = apiKey;
        }

        public void SetNHSContentApiKey(string apiKey)
        {
            NHSContentApiKey = apiKey;
        }

        public string GpTargetSystem { get; set; }

        public string CommunicationTargetSystem { get; set; }

        /// <summary>
        /// The host of the talnoVik services, which the legacy calls join their paths to.
        /// </summary>
        public override string ToString()
        {
            return ConnectHost;
        }
    }
}
