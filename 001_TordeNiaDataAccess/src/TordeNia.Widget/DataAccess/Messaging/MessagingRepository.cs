/*
 * Sends patient, self-booking and clinician-to-clinician messages, asks for AI-improved message
 * text, and files messages into the clinical system by posting JSON requests to endpoints and
 * reading JSON replies. Public send methods build a request, post it through PostMessageAsync or
 * PostAsync, and take the returned MessageId. When attachments are given, each file is then
 * uploaded against that id through the attachment repository. Such messages are created as not
 * ready to send, so the caller must later call the matching mark-ready method. Posting and upload
 * failures become SendMessageException, whose text and numeric code come from the paired GetError
 * and GetErrorCode tables, and scheduled times are read as London wall-clock times and sent as
 * UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.DataAccess.Http;
using TordeNia.DataAccess.Messaging;
using Newtonsoft.Json;
using TordeNia.DataAccess.Selfbook;

namespace TordeNia.Widget.DataAccess.Messaging;

/// <summary>
/// PostAsync and EndPoints come from the base repository; this class adds message-specific request
/// building, error mapping and time conversion.
/// </summary>
public class MessagingRepository : HttpRepositoryBase, IMessagingRepository
{
    /// <summary>
    /// Used only for attachment uploads, which happen after a message has been created and has a
    /// MessageId.
    /// </summary>
    private readonly IAttachmentRepository _attachmentRepository;
    public MessagingRepository(
        ILoggedInTokenProvider tokenProvider,
        IEndPoints endPoints,
        IAttachmentRepository attachmentRepository,
        IBuddyHttpClientFactory clientFactory,
        IBuddyLoggerFactory loggerFactory) : base(tokenProvider, endPoints, clientFactory)
    {
        Logger = loggerFactory.GetLoggerFor<MessagingRepository>();
        _attachmentRepository = attachmentRepository;
    }

    /// <summary>
    /// Overrides the base logger property; it is set once in the constructor and never changed.
    /// </summary>
    protected override IBuddyLogger Logger { get; }

    public async Task<string> SendMessageAsync(
        string patientId, 
        string messageText, 
        CodedTerm additionalCode, 
        bool isReplyRequested, 
        IEnumerable<FileInfo> attachmentInfo,
        string pqTemplateId,
        string templateId,
        string customPhoneNumber,
        string customEmailAddress,
        string optionalNote,
        bool saveToPatientRecord,
        string preferredChannel,
        DateTime? scheduledTime = null)
    {
        var request = new SendMessageRequest
        {
            PatientId = patientId
        };
        request.MessageText = messageText;
        request.IsReplyRequested = isReplyRequested;
        // True only when attachmentInfo is null. An empty but non-null list still creates the
        // message as not ready, leaving it waiting for MarkAsReadyToSendAsync.
        request.IsReadyToSend = attachmentInfo == null;
        request.SaveToPatientRecord = saveToPatientRecord;
        request.PqTemplateId = pqTemplateId;
        request.TemplateId = templateId;
        request.CustomPatientPhoneNumber = customPhoneNumber;
        request.CustomEmailAddress = customEmailAddress;
        // Null stays null; otherwise the value is read as London wall-clock time and converted to
        // UTC, e.g. 14:00 in July (BST, UTC+1) becomes 13:00 UTC.
        request.ScheduledTime = scheduledTime == null ? null : ConvertToLondonTime((DateTime)scheduledTime);
        // A null coded term leaves both code and term null rather than throwing.
        request.AdditionalCode = additionalCode?.Code;
        request.AdditionalTerm = additionalCode?.Term;
        // The note is never sent as null; a missing note becomes an empty string.
        request.AdditionalNote = optionalNote ?? string.Empty;
        request.PreferredChannel = preferredChannel;

        // The message is created first because each upload needs the MessageId from the reply.
        var response = await SendMessageAsync(request);
        if (attachmentInfo != null)
        {
            // Files upload one at a time in order; if one fails, SendMessageException propagates
            // while the message and any earlier files already exist on the server, and nothing
            // here undoes them.
            foreach (var item in attachmentInfo)
            {
                await UploadFileAsync(response.MessageId, item);
            }
        }
        
        return response.MessageId;
    }

    public async Task<string> SendSelfbookMessageAsync(
     string patientId,
     string messageText,
     string customMobileNumber,
     bool saveToPatientRecord,
     SlotType slotType,
     SelfbookAppointmentType appointmentType,
     string preferredChannel,
     List<int> requestedClinicians,
     DateTime? scheduledTime = null)
    {
        // int.Parse throws FormatException for a non-numeric patient id, before any request is
        // sent.
        var request = new SendSelfbookMessageRequest
        {
            PatientId = int.Parse(patientId)
        };
        request.MessageText = messageText;
        request.CustomMobileNumber = customMobileNumber;
        // With no scheduled time, the current time is converted to London time and then back to
        // UTC, so the request carries the present moment as a UTC string ending in "Z". A given
        // time is read as London wall-clock time, as in the patient send path.
        request.ScheduledTime = scheduledTime == null ? ConvertToLondonTimeAsString(TimeZoneInfo.ConvertTime(DateTime.Now, FindLondonTimeZone())) : ConvertToLondonTimeAsString((DateTime)scheduledTime);
        // slotType must be non-null because its Id and FriendlyName are read; appointmentType may
        // be null and then sends a null type.
        request.SlotTypeId = slotType.Id;
        request.AppointmentType = appointmentType?.Value;
        request.CustomSlotTypeName = slotType.FriendlyName;
        request.PreferredChannel = preferredChannel;
        request.SaveToPatientRecord = saveToPatientRecord;
        request.StaffFilter = requestedClinicians;

        // This path sets no ready flag and uploads no files, so no mark-ready call follows it.
        var response = await SendSelfbookMessageAsync(request);

        return response.MessageId;
    }

    public async Task<string> SendClinicianToClinicianMessageAsync(
        string patientId,
        string subject,
        string messageText,
        IEnumerable<FileInfo> attachmentInfo,
        bool saveToPatientRecord,
        string phonebookId,
        string recipient,
        bool includePatientCareSummary)
    {
        // As in the patient path, IsReadyToSend is false whenever attachments are passed; the
        // caller then uses MarkClinicianMessageAsReadyToSendAsync.
        var request = new SendClinicianMessageRequest
        {
            PatientId = patientId,
            Subject = subject,
            MessageText = messageText,
            SaveToPatientRecord = saveToPatientRecord,
            IsReadyToSend = attachmentInfo == null,
            PhoneBookId = phonebookId,
            Recipient = recipient,
            AppendMedicalRecord = includePatientCareSummary
        };

        // Posting errors become SendMessageException, but the reply is read and deserialized
        // outside that wrapper, so a malformed body surfaces as a JSON exception instead.
        var postMessageResponse = await PostMessageAsync<SendClinicianMessageRequest>(EndPoints.SendClinicianToClinicianMessage, request);

        var response = Newtonsoft.Json.JsonConvert.DeserializeObject<SendMessageResponse>(await postMessageResponse.ReadAsStringAsync());

        if (attachmentInfo != null)
        {
            foreach (var item in attachmentInfo)
            {
                // Uses the clinician-email upload rather than the patient upload used by
                // SendMessageAsync.
                await UploadFileForClinicianEmailAsync(response.MessageId, item);
            }
        }
        
        return response.MessageId;
    }

    public async Task<ImproveMessageWithAIResponse> ImproveMessageWithAI(ImproveMessageWithAIRequest request)
    {
        // Only the post is wrapped into SendMessageException; the deserialized reply is returned
        // as it is.
        var response = await PostMessageAsync<ImproveMessageWithAIRequest>(EndPoints.ImproveMessageWithAI, request);
        var improveMessage = JsonConvert.DeserializeObject<ImproveMessageWithAIResponse>(await response.ReadAsStringAsync());
        return improveMessage;
    }

    private async Task<SendMessageResponse> SendMessageAsync(SendMessageRequest request)
    {
        // Only the POST is wrapped; reading and deserializing the reply happen after it,
        // unwrapped.
        var response = await PostMessageAsync<SendMessageRequest>(EndPoints.SendMessage, request);
            
        var resp = await response.ReadAsStringAsync();

        
        return JsonConvert.DeserializeObject<SendMessageResponse>(resp);
    }
    
    private async Task<SendMessageResponse> SendSelfbookMessageAsync(SendSelfbookMessageRequest request)
    {
        // Unlike callers of PostMessageAsync, both the post and deserialization sit inside this
        // try, so a malformed reply becomes SendMessageException("Message API", ...) through the
        // general catch.
        try
        {
            var response = await PostAsync(EndPoints.SendSelfbookMessage, request);

            var resp = await response.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<SendMessageResponse>(resp);
        }
        catch (UpdateDataException e)
        {
            // The inner exception of UpdateDataException drives the text and code, and its status
            // code is carried over.
            throw new SendMessageException(GetError(e.InnerException), GetErrorCode(e.InnerException), e, e.StatusCode);
        }
        catch (Exception e)
        {
            throw new SendMessageException("Message API", e);
        }
    }

    /// <summary>
    /// Central wrapper for posts: UpdateDataException is mapped through its inner exception and
    /// keeps its status code, and any other exception becomes a generic "Message API"
    /// SendMessageException that keeps the original as its inner exception.
    /// </summary>
    private async Task<HttpContent> PostMessageAsync<T>(string endPoint, T request)
    {
        try
        {
            return await PostAsync(endPoint, request);
        }
        catch (UpdateDataException e)
        {
            throw new SendMessageException(GetError(e.InnerException), GetErrorCode(e.InnerException), e, e.StatusCode);
        }
        catch (Exception e)
        {
            throw new SendMessageException("Message API", e);
        }
    }

    private static string GetError(Exception exception)
    {
        // A null inner exception matches no type arm and falls to the default "SWIFT"; a
        // ConnectException goes to the detailed overload below.
        return exception switch
        {
            InvalidOperationException => "Message API",
            HttpRequestException => "SWIFT",
            ConnectException connectException => GetError(connectException),
            _ => "SWIFT"
        };
    }

    /// <summary>
    /// Text table for ConnectException, kept in step with GetErrorCode(ConnectException). A change
    /// to one Message or Details case usually needs the matching change in the other. Example:
    /// Message "ERROR_CODE_1" with Details " Patient Email contact is not on file " trims to the
    /// known text and yields "Patient Email Address Unknown", while GetErrorCode gives 9192.
    /// </summary>
    private static string GetError(ConnectException connectException)
    {
        var message = connectException?.Message;
        if (message != null)
        {
            switch (message)
            {
                case "ERROR_CODE_1":
                {
                    // Details is trimmed before comparison so that surrounding whitespace does not
                    // stop a match; the unmatched case returns the untrimmed Details.
                    var details = connectException.Details.Trim();
                    if (details == "Patient Email Digital id is not on file")
                    {
                        return "Patient Email Address Unknown";
                    }
                    if (details == "Patient Email contact is not on file")
                    {
                        return "Patient Email Address Unknown";
                    }
                    return connectException.Details;
                }
                case "ERROR_CODE_2":
                {
                    var details = connectException.Details.Trim();
                    if (details == "ERROR_DETAIL_1")
                    {
                        return "Patient Unreachable";
                    }
                    // Any other detail under this message collapses to the generic "SWIFT" text.
                    return "SWIFT";
                }
                case "ERROR_CODE_3":
                    return "NHS Number Unknown";
                case "ERROR_CODE_4":
                    return "MESSAGE_DESTINATION_FAILED";
                case "ERROR_CODE_5":
                    return "NHS Number Invalid";
                case "ERROR_CODE_6":
                    return "Patient Email Address Unknown";
                case "ERROR_CODE_7":
                    return connectException.Details;
            }
        }

        // Reached when Message is null or matches no case. "Bad Gateway" is a substring test,
        // while "Service Unavailable" must match exactly.
        if (connectException.Details.Contains("Bad Gateway"))
        {
            return "502 Bad Gateway";
        }
        if (connectException.Details == "Service Unavailable")
        {
            return "Service Unavailable - Please Try Again Shortly";
        }

        return "SWIFT";
    }

    /// <summary>
    /// Inner exceptions that are not ConnectException, including null, give code 0.
    /// </summary>
    private static int GetErrorCode(Exception exception)
    {
        return exception is ConnectException connectException 
            ? GetErrorCode(connectException) 
            : 0;
    }

    /// <summary>
    /// Returns either a numeric code from the message table or an HTTP status number, and callers
    /// receive both kinds in the same int.
    /// </summary>
    private static int GetErrorCode(ConnectException connectException)
    {
        var message = connectException?.Message;
        if (message != null)
        {
            switch (message)
            {
                case "ERROR_CODE_1":
                {
                    // Uses the same trimmed comparison as the text table; 9184 and 9192 mean the
                    // same details here as under the shared case below.
                    var details = connectException.Details.Trim();
                    if (details == "Patient Email Digital id is not on file")
                    {
                        return 9184;
                    }
                    if (details == "Patient Email contact is not on file")
                    {
                        return 9192;
                    }
                    return 9191;
                }
                // Four messages share one details lookup, and unmatched details give 0. The text
                // table differs: there ERROR_CODE_3, 5 and 6 return fixed text whatever the
                // details.
                case "ERROR_CODE_2":
                case "ERROR_CODE_3":
                case "ERROR_CODE_5":
                case "ERROR_CODE_6":
                {
                    var details = connectException.Details.Trim();
                    if (details == "Patient Email Digital id is not on file")
                    {
                        return 9184;
                    }
                    if (details == "Patient Email contact is not on file")
                    {
                        return 9192;
                    }
                    if (details == "ERROR_DETAIL_1")
                    {
                        return 9180;
                    }
                    if (details == "ERROR_DETAIL_2")
                    {
                        return 9178;
                    }
                    return 0;
                }
                case "ERROR_CODE_4":
                    return 9192;
                case "ERROR_CODE_7":
                    // The code comes from ConnectException.ConvertToResponseCode applied to the
                    // message string, cast to int.
                    return (int)ConnectException.ConvertToResponseCode(message);
            }
        }

        // The fallback mirrors the text table: 502 for Bad Gateway and 503 for Service
        // Unavailable. Anything else gives 401, so an unrecognised ConnectException reports 401.
        if (connectException.Details.Contains("Bad Gateway"))
        {
            return (int)HttpStatusCode.BadGateway;
        }
        if (connectException.Details == "Service Unavailable")
        {
            return (int)HttpStatusCode.ServiceUnavailable;
        }

        return (int)HttpStatusCode.Unauthorized;
    }

    /// <summary>
    /// Maps errors like the post wrapper but passes no status code, so a failed upload does not
    /// carry the server's HTTP status into SendMessageException.
    /// </summary>
    private async Task UploadFileAsync(string messageId, FileInfo info)
    {
        try
        { 
            await _attachmentRepository.UploadAsync(messageId, info);
        }
        catch (UpdateDataException e)
        {
            throw new SendMessageException(GetError(e.InnerException), GetErrorCode(e.InnerException), e);
        }
        catch (Exception e)
        {
            throw new SendMessageException("Message API", e);
        }
    }

    /// <summary>
    /// Clinician-email counterpart of UploadFileAsync, with the same error mapping.
    /// </summary>
    private async Task UploadFileForClinicianEmailAsync(string messageId, FileInfo info)
    {
        try
        {
            await _attachmentRepository.UploadFileForClinicianEmailAsync(messageId, info);
        }
        catch (UpdateDataException e)
        {
            throw new SendMessageException(GetError(e.InnerException), GetErrorCode(e.InnerException), e);
        }
        catch (Exception e)
        {
            throw new SendMessageException("Message API", e);
        }
    }

    /// <summary>
    /// Marks the message ready to transmit for Messages which have attachments
    /// </summary>
    /// <param name="messageId">The messages to mark ready to transmit</param>
    public async Task MarkAsReadyToSendAsync(string messageId)
    {
        // The id goes both into the endpoint template and into the body. The reply is not read, so
        // success is simply the absence of an exception.
        var response = await PostMessageAsync(string.Format(EndPoints.MarkMessageReady, messageId), new MarkMessageReadyRequest { MessageId = messageId });
    }

    /// <summary>
    /// Marks the clinician to clinician message ready to transmit for Messages which have attachments
    /// </summary>
    /// <param name="messageId">The messages to mark ready to transmit</param>
    public async Task MarkClinicianMessageAsReadyToSendAsync(string messageId)
    {
        // Targets the clinician endpoint; it is the follow-up for messages created through
        // SendClinicianToClinicianMessageAsync with attachments.
        var response = await PostMessageAsync(string.Format(EndPoints.MarkClinicianMessageReady, messageId), new MarkMessageReadyRequest { MessageId = messageId });
    }

    /// <summary>
    /// Reports failure in the returned HttpResult instead of throwing. Success gives OK with the
    /// parsed body, and SendMessageException gives its status or 500. Any other exception,
    /// including a JSON error while parsing, sets only Error.
    /// </summary>
    public async Task<HttpResult<SaveToPatientRecordResponse>> SaveToClinicalSystemAsync(string messageId)
    {
        try
        {
            var httpContent = await PostMessageAsync(string.Format(EndPoints.SaveToClinicalSystem, messageId), new SaveToPatientRecordRequest { ClinicianMessageId = messageId });

            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Result = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveToPatientRecordResponse>(await httpContent.ReadAsStringAsync());
            response.StatusCode = HttpStatusCode.OK;

            return response;
        }
        catch (SendMessageException e)
        {
            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Error = e;

            // GetHttpStatusCode turns a zero status into 500, e.g. when the exception carries no
            // status.
            response.StatusCode = GetHttpStatusCode(e);
            return response;
        }
        catch (Exception e)
        {
            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Error = e;
            return response;
        }
    }

    public async Task MarkMessageAsReadCodedAsync(string messageId)
    {
        // Sends the save-to-record request body with the message id as ClinicianMessageId; the
        // reply is ignored.
        var response = await PostMessageAsync(string.Format(EndPoints.MarkMessageAsReadCoded, messageId), new SaveToPatientRecordRequest { ClinicianMessageId = messageId });
    }

    /// <summary>
    /// Keeps the message's attachments in the cloud once it is filed, instead of letting them expire
    /// </summary>
    public async Task MarkAttachmentsAsKeptInCloudAsync(string messageId)
    {
        // The reply is not read; a failed post surfaces as SendMessageException.
        var response = await PostMessageAsync(string.Format(EndPoints.KeepAttachmentsInCloud, messageId), new MarkMessageReadyRequest { MessageId = messageId });
    }

    /// <summary>
    /// Same contract as SaveToClinicalSystemAsync, but against the self-booking endpoint.
    /// </summary>
    public async Task<HttpResult<SaveToPatientRecordResponse>> SaveSelfbookToClinicalSystemAsync(string messageId)
    {
        try
        {
            var httpContent = await PostMessageAsync(string.Format(EndPoints.SaveSelfbookToClinicalSystem, messageId), new SaveToPatientRecordRequest { ClinicianMessageId = messageId });

            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Result = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveToPatientRecordResponse>(await httpContent.ReadAsStringAsync());
            response.StatusCode = HttpStatusCode.OK;

            return response;
        }
        catch (SendMessageException e)
        {
            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Error = e;

            response.StatusCode = GetHttpStatusCode(e);
            return response;
        }
        catch (Exception e)
        {
            var response = new HttpResult<SaveToPatientRecordResponse>();
            response.Error = e;
            return response;
        }
    }

    private static HttpStatusCode GetHttpStatusCode(SendMessageException exception)
    {
        // Zero, meaning no status was recorded, maps to 500; any other value passes through
        // unchanged.
        return exception.StatusCode != 0 ? exception.StatusCode : HttpStatusCode.InternalServerError;
    }

    private static TimeZoneInfo FindLondonTimeZone()
    {
        // Tries the Windows time zone id first and falls back to the IANA id; if neither exists,
        // the second lookup's exception propagates.
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
        }
        catch (TimeZoneNotFoundException)
        {
            return TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
        }
    }

    private DateTime? ConvertToLondonTime(DateTime dateTime)
    {
        // Reads dateTime as London local time, attaches London's offset for that moment and
        // returns the UTC instant. DateTimeOffset throws for a Utc-kind value whenever that offset
        // is non-zero.
        var londonTimeZone = FindLondonTimeZone();
        var londonTime = new DateTimeOffset(dateTime, londonTimeZone.GetUtcOffset(dateTime));
        return londonTime.UtcDateTime;
    }

    private string ConvertToLondonTimeAsString(DateTime dateTime)
    {
        var londonTimeZone = FindLondonTimeZone();
        var londonTime = new DateTimeOffset(dateTime, londonTimeZone.GetUtcOffset(dateTime));
        // Same conversion as ConvertToLondonTime, written with seven fractional digits and a
        // trailing "Z" because UtcDateTime has Utc kind; e.g. London 09:30 in January gives
        // 09:30:00.0000000Z.
        return londonTime.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK");
    }
}
