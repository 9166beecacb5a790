// Stands in for the talnoVik attachment service: files uploaded to a message or a clinician email, and their download.
//
// The store keeps every file in the collection "attachments" (seed: Seed/attachments.json), one object each:
//   { id "a-…", messageId (a conversation message or a clinician email), fileName, content (base64), expired }
// and lists it on its message ({id,fileName,fileSizeBytes,clinicalRecordStatus,expired}), where the in-tray reads it.
// An expired attachment is listed but its content is gone: its download is refused with 410.
// The download also serves the triage files of the collection "files" (seed: Seed/files.json, a request's photo).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Hosts.Backend
{
    public static class AttachmentRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // the seed attachments are listed on their messages
            foreach (var attachment in store.Items("attachments"))
            {
                var message = store.Items("conversations").SelectMany(c => (JsonArray)c["messages"]).First(m => (string)m["id"] == (string)attachment["messageId"]);
                ((JsonArray)message["attachments"]).Add(Listed(attachment));
            }

            // multipart: the file (its name in a "Name" header) and the field "MessageId"
            app.MapPost("api/attachments", async (HttpRequest request) =>
            {
                var (messageId, fileName, content) = await ReadUploadAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var (_, message) = MessagingRoutes.FindOutgoing(store, messageId);
                    return message == null ? InTrayRoutes.NotFound("message") : Add(store, message, messageId, fileName, content);
                });
            });

            // the path keeps its "{0}" or names the email; the email is the MessageId field
            app.MapPost("api/attachments/{id}/clinician-emails", async (HttpRequest request) =>
            {
                var (messageId, fileName, content) = await ReadUploadAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var email = MessagingRoutes.ClinicianEmail(store, messageId);
                    return email == null ? InTrayRoutes.NotFound("clinician email") : Add(store, email, messageId, fileName, content);
                });
            });

            app.MapGet("api/attachments/{id}/download", (HttpRequest request, string id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var attachment = store.Items("attachments").Concat(store.Items("files")).FirstOrDefault(a => (string)a["id"] == id);
                if (attachment == null)
                {
                    return InTrayRoutes.NotFound("attachment");
                }

                return (bool?)attachment["expired"] == true
                    ? BackendStore.Error(StatusCodes.Status410Gone, "ERROR_CODE_7", "The attachment has expired")
                    : Results.File(Convert.FromBase64String((string)attachment["content"]), "application/octet-stream", (string)attachment["fileName"]);
            }));
        }

        private static IResult Add(BackendStore store, JsonObject owner, string messageId, string fileName, byte[] content)
        {
            if (string.IsNullOrEmpty(fileName) || content == null)
            {
                return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "No file was sent");
            }

            var attachment = new JsonObject
            {
                ["id"] = "a-" + store.NewId(),
                ["messageId"] = messageId,
                ["fileName"] = fileName,
                ["content"] = Convert.ToBase64String(content),
                ["expired"] = false,
            };
            store.Items("attachments").Add(attachment);
            ((JsonArray)owner["attachments"]).Add(Listed(attachment));
            return Results.Json(new { id = (string)attachment["id"] });
        }

        /// <summary>The attachment as its message lists it.</summary>
        private static JsonObject Listed(JsonNode attachment) => new JsonObject
        {
            ["id"] = (string)attachment["id"],
            ["fileName"] = (string)attachment["fileName"],
            ["fileSizeBytes"] = attachment["content"] == null ? 0 : Convert.FromBase64String((string)attachment["content"]).Length,
            ["clinicalRecordStatus"] = "not saved",
            ["expired"] = (bool)attachment["expired"],
        };

        private static async Task<(string MessageId, string FileName, byte[] Content)> ReadUploadAsync(HttpRequest request)
        {
            string messageId = null, fileName = null;
            byte[] content = null;
            if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var type) || type.Boundary.Length == 0)
            {
                return (null, null, null);
            }

            var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, request.Body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                using var data = new MemoryStream();
                await section.Body.CopyToAsync(data);
                if (section.Headers.TryGetValue("Name", out var name))
                {
                    (fileName, content) = (name.ToString(), data.ToArray());
                }
                else if (ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition)
                    && HeaderUtilities.RemoveQuotes(disposition.Name).Equals("MessageId", StringComparison.OrdinalIgnoreCase))
                {
                    messageId = System.Text.Encoding.UTF8.GetString(data.ToArray());
                }
            }

            return (messageId, fileName, content);
        }
    }
}
