/*
 * Central set of service endpoint addresses, header names and API keys for the data-access code.
 * Most members are parameterless string getters; members that need an id take it and return the
 * address for that id. Two keys change only through SetAwsApiKey and SetNHSContentApiKey, and the
 * practice's clinical and communication systems are settable properties, so what a reader sees
 * depends on whether those calls and assignments have run yet.
 */
using System.Net.Http.Headers;

namespace TordeNia.Widget.DataAccess
{
    public interface IEndPoints
    {
        string AuthToken { get; }
        string DeleteAuthToken { get;  }
        string SendMessage { get; }
        string SendSelfbookMessage { get; }
        string MarkMessageReady { get; }
        string MarkClinicianMessageReady { get; }
        string SaveToClinicalSystem { get; }
        string MarkMessageAsReadCoded { get; }
        string SaveSelfbookToClinicalSystem { get; }
        string KeepAttachmentsInCloud { get; }
        string SendClinicianToClinicianMessage  { get; }
        string ConnectHost { get; }
        string NHSApiHost { get; }
        /// <summary>
        /// Read-only here; SetNHSContentApiKey is the interface's only way to change it.
        /// </summary>
        string NHSContentApiKey { get; }
        string NHSPublicHost { get; }
        string CreateVideoSession { get; }
        string CreateInstantVideoSession { get; }
        string GetVideoInviteTemplate { get; }
        string GetLoggerConfig { get; }
        /// <summary>
        /// Header names only; the token and key values come from other members or callers.
        /// </summary>
        string TokenHeaderKey { get; }
        string ApiKeyHeaderKey { get;  }
        /// <summary>
        /// Read-only here; SetAwsApiKey is the interface's only way to change it.
        /// </summary>
        string AwsApiKey { get;  }
        /// <summary>
        /// Accept header value of the same type that IBuddyHttpClientFactory.Get takes as
        /// acceptedContent.
        /// </summary>
        MediaTypeWithQualityHeaderValue AwsAcceptedContent { get; }
        void SetAwsApiKey(string apiKey);
        void SetNHSContentApiKey(string apiKey);
        string Conversations { get; }
        string TriageRequestList { get; }
        string GetTriageDetails { get; }
        string GetTriageUsersAndTeams { get; }
        string GetUsersAndTeams { get; }
        string AddTriageNote { get; }
        string AssignTriageToUser { get; }
        string AssignTriageToTeam { get; }
        string AssignConversationToUser { get; }
        string AssignConversationToTeam { get; }
        string RemoveTriageUserAssignment { get; }
        string RemoveTriageTeamAssignment { get; }
        string RemoveConversationUserAssignment { get; }
        string RemoveConversationTeamAssignment { get; }
        string ReplyToTriagePatient { get; }
        string ToggleTriageDoneStatus { get; }
        /// <summary>
        /// Actions on one failed message take its id and return that item's address rather than a
        /// fixed path.
        /// </summary>
        string ToggleFailedMessageStatus(string failedMessageId);
        string RetryFailedMessage(string failedMessageId);
        /// <summary>
        /// Takes the flagged status as a string, whereas TriageFlagFilter models flag levels as an
        /// enum, so a caller converting between them must supply the text form.
        /// </summary>
        string UpdateTriageFlaggedStatus(string triageId, string flaggedStatus);
        string GetConversation { get; }
        /// <summary>
        /// One of several lookups, like the installer, attachment and file downloads below, whose
        /// address depends on the id passed in.
        /// </summary>
        string GetConversationByOutgoingId(string outgoingId);
        string GetFailedMessages { get; }
        string PutConversationEndPoint { get; }
        string InstallersEndpoint { get; }
        string UploadAttachment { get; }
        string UploadAttachmentForClinicianEmail { get; }
        string GetInstallerDownloadEndpoint(string installerId);
        string GetAttachmentDownloadEndpoint(string attachmentId);
        string GetUpdatePatientMessageStatusUrl(string messageId);
        string SavePqToClinicalSystem { get; }
        string Templates { get; }
        string TemplateImport { get; }
        string PqTemplates { get; }
        string PqViewerRoot { get; }
        string CodedTerms { get; }
        string FindContact(string contact);
        string ListContacts { get; }
        string EmailSupport { get; }
        string MarkCoversationRead { get; }
        string UnreadMessages { get; }
        string ExcludeSending { get; }
        string SearchPatients { get; }
        string SelfbookSlotTypes { get; }
        /// <summary>
        /// Staff are fetched per slot type, so the slot type id is part of the returned address.
        /// </summary>
        string SelfbookSlotStaff(string slotTypeId);
        string DownloadFile(string attachmentId);
        string GetGreetingsAndSignatures { get; }
        string AddGreeting { get; }
        /// <summary>
        /// Greeting and signature ids are ints in IGreetingsAndSignaturesRepository but strings
        /// here, so callers convert them before building these addresses.
        /// </summary>
        string UpdateGreeting(string greetingId);
        string DeleteGreeting(string greetingId);
        string AddSignature { get; }
        string UpdateSignature(string signatureId);
        string DeleteSignature(string signatureId);
        string ImproveMessageWithAI { get; }
        string CreatePatientCareSummary { get; }
        string RetrievePatientCareSummary { get; }
        string TemplateCategories { get; }
        string CampaignTemplates { get; }

        /// <summary>The practice's clinical system, from the practice information.</summary>
        string GpTargetSystem { get; set; }

        /// <summary>The channel the practice messages patients on, from the practice information.</summary>
        string CommunicationTargetSystem { get; set; }
    }
}
