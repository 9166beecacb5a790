// Stands in for the talnoVik messaging service: messages to patients (SMS, email, NHS App), marking them ready once
// their attachments are uploaded, filing and read-coding them, clinician-to-clinician email, and the text services
// ("improve with AI", the patient care summary), which here compute their result from what they are sent.
//
// A message to a patient is kept as an outgoing message of the patient's conversation (store.AddOutgoingMessage), so the
// in-tray reads it back; it stays "pending" until marked ready when it was sent with attachments to follow.
// Clinician emails are kept in the collection "clinicianEmails": { id, patientId, subject, messageText, recipient,
// phonebookId, appendMedicalRecord, sentById, status "pending"|"sent", attachments:[{id,fileName,fileSizeBytes}] }.
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class MessagingRoutes
    {
        /// <summary>The length "improve with AI" shortens a message to: one SMS part.</summary>
        public const int ShortMessageLength = 160;

        public static void Map(WebApplication app, BackendStore store)
        {
            // POST api/sessions with a user name is sign-in (AuthRoutes); any other body is a message to a patient
            app.MapPost("api/sessions", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user => SendToPatient(store, user, body));
            });

            app.MapPost("api/sessions/{id}/mark-ready", (HttpRequest request, string id) => WithOutgoing(store, request, id, (user, conversation, message) =>
            {
                if ((string)message["deliveryStatus"] != "pending")
                {
                    return BackendStore.Error(StatusCodes.Status409Conflict, "ERROR_CODE_7", "The message was sent already");
                }

                message["deliveryStatus"] = (string)conversation["status"] == "scheduled" ? "scheduled" : "sent";
                return Results.Ok();
            }));

            // filed in the patient record by the backend ("via the cloud")
            app.MapPost("api/sessions/{id}/save-message", (HttpRequest request, string id) => WithOutgoing(store, request, id, (user, conversation, message) =>
                SaveToPatientRecord(user, message)));

            app.MapPost("api/sessions/{id}/save-selfbook", (HttpRequest request, string id) => WithOutgoing(store, request, id, (user, conversation, message) =>
                message["selfbook"] == null
                    ? BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Not a self-book message")
                    : SaveToPatientRecord(user, message)));

            // the message's attachments are kept once it is filed: they no longer expire
            app.MapPost("api/sessions/{id}/keep-attachments", (HttpRequest request, string id) => WithOutgoing(store, request, id, (user, conversation, message) =>
            {
                message["attachmentsKept"] = true;
                return Results.Ok();
            }));

            // read-coded: the message's code was added to the patient record
            app.MapPost("api/sessions/{id}", (HttpRequest request, string id) => WithOutgoing(store, request, id, (user, conversation, message) =>
            {
                message["readCoded"] = true;
                return Results.Ok();
            }));

            app.MapPost("api/clinician-email", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var recipient = (string)body?["recipient"];
                    var contact = ContactRoutes.Find(store, (string)body?["phonebookId"]);
                    recipient = string.IsNullOrWhiteSpace(recipient) ? (string)contact?["emailAddress"] : recipient;
                    if (string.IsNullOrWhiteSpace(recipient) || !recipient.Contains('@'))
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "The email has no recipient address");
                    }

                    var email = new JsonObject
                    {
                        ["id"] = "e-" + store.NewId(),
                        ["patientId"] = (string)body["patientId"],
                        ["subject"] = (string)body["subject"],
                        ["messageText"] = (string)body["messageText"],
                        ["recipient"] = recipient,
                        ["phonebookId"] = (string)body["phonebookId"],
                        ["appendMedicalRecord"] = (bool?)body["appendMedicalRecord"] ?? false,
                        ["sentById"] = (string)user["memberId"],
                        ["status"] = (bool?)body["isReadyToSend"] == false ? "pending" : "sent",
                        ["attachments"] = new JsonArray(),
                    };
                    store.Items("clinicianEmails").Add(email);
                    return Results.Json(new { messageId = (string)email["id"] });
                });
            });

            app.MapPost("api/clinician-email/{id}/mark-ready", (HttpRequest request, string id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var email = ClinicianEmail(store, id);
                if (email == null)
                {
                    return InTrayRoutes.NotFound("clinician email");
                }

                email["status"] = "sent";
                return Results.Ok();
            }));

            // {originalMessage} -> {originalMessage, shortenedMessage}: the text tidied and cut to one SMS part at a word
            app.MapPost("api/ai/improve-patient-message", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var original = (string)body?["originalMessage"] ?? string.Empty;
                    return Results.Json(new { originalMessage = original, shortenedMessage = Shorten(original) });
                });
            });

            // the patient care summary: asked for by patient ({patientId} -> {requestId}), then downloaded ({requestId} -> file)
            app.MapPost("CareSummary", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var patient = PatientRoutes.Find(store, (string)body?["patientId"]);
                    if (patient == null)
                    {
                        return BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_3", "NHS number unknown");
                    }

                    var summary = new JsonObject { ["requestId"] = "s-" + store.NewId(), ["text"] = CareSummary(store, patient) };
                    store.Items("careSummaries").Add(summary);
                    return Results.Json(new { requestId = (string)summary["requestId"] });
                });
            });

            app.MapPost("CareSummary/Download", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var summary = store.Items("careSummaries").FirstOrDefault(s => (string)s["requestId"] == (string)body?["requestId"]);
                    return summary == null
                        ? BackendStore.Error(StatusCodes.Status404NotFound, "NotFound", "No such care summary")
                        : Results.File(Encoding.UTF8.GetBytes((string)summary["text"]), "text/plain", "care-summary.txt");
                });
            });
        }

        /// <summary>The outgoing message <paramref name="messageId"/> and its conversation, or (null, null).</summary>
        public static (JsonObject Conversation, JsonObject Message) FindOutgoing(BackendStore store, string messageId)
        {
            foreach (var conversation in store.Items("conversations"))
            {
                var message = ((JsonArray)conversation["messages"]).FirstOrDefault(m => (string)m["id"] == messageId && (string)m["authorType"] == "clinician");
                if (message != null)
                {
                    return ((JsonObject)conversation, (JsonObject)message);
                }
            }

            return (null, null);
        }

        public static JsonObject ClinicianEmail(BackendStore store, string id)
            => (JsonObject)store.Items("clinicianEmails").FirstOrDefault(e => (string)e["id"] == id);

        /// <summary>
        /// Checks that the patient can be reached on <paramref name="channel"/> ("sms", "email", "nhsapp") and adds the
        /// message to their conversation; null and the refusal when they cannot.
        /// </summary>
        public static (JsonObject Message, IResult Refusal) AddToConversation(BackendStore store, JsonObject user, JsonNode patientId, string messageText,
            string channel, string customPhoneNumber, string customEmailAddress, string scheduledAt)
        {
            var patient = int.TryParse(patientId?.ToString(), out var id) ? store.Items("patients").FirstOrDefault(p => (int)p["id"] == id) : null;
            if (patient == null)
            {
                return (null, BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_3", "NHS number unknown"));
            }

            if (string.IsNullOrWhiteSpace(messageText))
            {
                return (null, BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "The message has no text"));
            }

            var phone = string.IsNullOrWhiteSpace(customPhoneNumber) ? (string)patient["mobileNumber"] : customPhoneNumber;
            var email = string.IsNullOrWhiteSpace(customEmailAddress) ? (string)patient["email"] : customEmailAddress;
            var refusal = channel switch
            {
                "sms" when (bool)patient["excludeSending"] => BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_4", "The patient does not take messages"),
                "sms" when string.IsNullOrWhiteSpace(phone) => BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_2", "ERROR_DETAIL_1"),
                "email" when string.IsNullOrWhiteSpace(email) => BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_1", "Patient Email contact is not on file"),
                "nhsapp" when !(bool)patient["nhsAppEnrolled"] => BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_2", "ERROR_DETAIL_2"),
                "sms" or "email" or "nhsapp" => null,
                _ => BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Unknown channel " + channel),
            };
            if (refusal != null)
            {
                return (null, refusal);
            }

            var message = store.AddOutgoingMessage(user, id, messageText, channel, scheduledAt);
            message["recipientPhoneNumber"] = channel == "sms" ? phone : null;
            message["recipientEmailAddress"] = channel == "email" ? email : null;
            return (message, null);
        }

        /// <summary>The channel as the backend names it: "sms", "email" or "nhsapp".</summary>
        public static string Channel(JsonNode preferredChannel) => ((string)preferredChannel ?? "sms").Trim().ToLowerInvariant();

        /// <summary>The time a message is to go out (ISO 8601, UTC), or null when it goes now.</summary>
        public static string ScheduledAt(JsonNode scheduledTime)
            => DateTime.TryParse(scheduledTime?.ToString(), null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var at)
                && at > DateTime.UtcNow.AddMinutes(1) ? at.ToString("o") : null;

        internal static IResult WithOutgoing(BackendStore store, HttpRequest request, string messageId, Func<JsonObject, JsonObject, JsonObject, IResult> handle)
            => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var (conversation, message) = FindOutgoing(store, messageId);
                return message == null ? InTrayRoutes.NotFound("message") : handle(user, conversation, message);
            });

        private static IResult SendToPatient(BackendStore store, JsonObject user, JsonNode body)
        {
            var (message, refusal) = AddToConversation(store, user, body?["patientId"], (string)body?["messageText"], Channel(body?["preferredChannel"]),
                (string)body?["customPatientPhoneNumber"], (string)body?["customNhsMail"], ScheduledAt(body?["scheduledTime"]));
            if (refusal != null)
            {
                return refusal;
            }

            message["isReplyRequested"] = (bool?)body["isReplyRequested"] ?? false;
            if ((bool?)body["isReadyToSend"] == false)
            {
                message["deliveryStatus"] = "pending";
            }

            return Results.Json(new { messageId = (string)message["id"] });
        }

        private static IResult SaveToPatientRecord(JsonObject user, JsonObject message)
        {
            message["clinicalRecordStatus"] = "saved";
            message["clinicalRecordStatusUpdate"] = new JsonObject
            {
                ["clinicianId"] = (string)user["memberId"],
                ["firstName"] = (string)user["firstName"],
                ["lastName"] = (string)user["lastName"],
                ["changedAt"] = InTrayRoutes.Now(),
            };
            return Results.Json(new { messageId = (string)message["id"] });
        }

        private static string Shorten(string text)
        {
            var tidy = Regex.Replace(text, @"\s+", " ").Trim();
            if (tidy.Length <= ShortMessageLength)
            {
                return tidy;
            }

            var cut = tidy.LastIndexOf(' ', ShortMessageLength);
            return tidy.Substring(0, cut > 0 ? cut : ShortMessageLength).TrimEnd(' ', ',', ';');
        }

        /// <summary>A plain-text summary of the patient: details and the messages of their conversations, oldest first.</summary>
        private static string CareSummary(BackendStore store, JsonNode patient)
        {
            var text = new StringBuilder();
            text.AppendLine($"Patient care summary: {(string)patient["title"]} {(string)patient["firstName"]} {(string)patient["surname"]}");
            text.AppendLine($"NHS number: {(string)patient["nhsNumber"]}; born {(string)patient["dateOfBirth"]}; {(string)patient["gender"]}");
            foreach (var message in store.Items("conversations").Where(c => (int)c["patientId"] == (int)patient["id"])
                .SelectMany(c => (JsonArray)c["messages"]).OrderBy(m => (string)m["createdAt"]))
            {
                text.AppendLine($"{(string)message["createdAt"]} {(string)message["authorType"]}: {(string)message["messageText"]}");
            }

            return text.ToString();
        }
    }
}
