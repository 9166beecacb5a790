// Stands in for the talnoVik in-tray service: conversations with patients, their list, details, status, reading and assignment.
//
// The store keeps the conversations in the collection "conversations" (seed: Seed/conversations.json), one object each:
//   id              "c-3001"
//   patientId       the patient's id in "patients" (int)
//   status          "open", "closed" or "scheduled" (not sent yet)
//   type            "message" or "questionnaire"
//   isRead          false while a patient's reply waits to be read
//   createdById     memberId of the user who started it
//   assigned        { "users": [{id,name}], "teams": [{id,name}] }
//   video           optional { guest_video_url, clinician_video_url }
//   pq              optional questionnaire: { templateId, respondedAt, clinicalRecordStatus, score, answers:[{q,t,a}] }
//   statusChangeLog [{ clinicianId, title, firstName, lastName, changedAt, changedTo }]
//   messages        oldest first: [{ id "m-…", authorType "clinician"|"patient", authorTitle, authorFirstName, authorLastName,
//                   messageText, createdAt, sentAt, clinicalRecordStatus "not saved"|"saving"|"saved", attachments:[{id,fileName,
//                   fileSizeBytes,clinicalRecordStatus,expired}], sentViaChannel, deliveryStatus, deliveryTime,
//                   recipientPhoneNumber, recipientEmailAddress; patient messages once read: readAt, readById, readByName }]
// A message sent to a patient is appended with store.AddOutgoingMessage(user, patientId, text, channel): to the patient's
// latest open conversation, or to a new one (always a new one when it is scheduled).
// A failed message's id (collection "failedMessages") opens by the outgoing-message route as its patient with that one
// undelivered message, retry allowed while it is not done.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class InTrayRoutes
    {
        /// <summary>Items a page of the in-tray, triage and failed-message lists.</summary>
        public const int PageSize = 4;

        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("api/conversations", (HttpRequest request) => AsSignedInUser(store, request, user =>
            {
                var query = request.Query;
                var found = store.Items("conversations").Where(c => IsListed(c, user, query))
                    .OrderByDescending(c => (string)Last(c)?["createdAt"]);
                return Page(found, query, c => Summary(store, c), (items, page, pages, total) =>
                    new JsonObject { ["items"] = items, ["pageSize"] = PageSize, ["pageCount"] = pages });
            }));

            app.MapGet("api/conversations/unread", (HttpRequest request) => AsSignedInUser(store, request, user =>
            {
                var mine = store.Items("conversations").Where(c => (string)c["createdById"] == (string)user["memberId"]
                    || ((JsonArray)c["assigned"]["users"]).Any(u => (string)u["id"] == (string)user["memberId"]));
                var unread = mine.SelectMany(c => (JsonArray)c["messages"])
                    .Where(m => (string)m["authorType"] == "patient" && m["readAt"] == null)
                    .Select(m => (JsonNode)(string)m["id"]);
                return Json(new JsonObject { ["messageIds"] = new JsonArray(unread.ToArray()) });
            }));

            app.MapGet("api/conversations/{id}", (HttpRequest request, string id) => WithConversation(store, request, id,
                (user, conversation) => Json(Detail(store, conversation))));

            app.MapGet("api/conversations/outgoing/{messageId}", (HttpRequest request, string messageId) => AsSignedInUser(store, request, user =>
            {
                var conversation = store.Items("conversations").FirstOrDefault(c => FindMessage(c, messageId) != null);
                var failed = store.Items("failedMessages").FirstOrDefault(f => (string)f["id"] == messageId);
                if (conversation == null && failed != null)
                {
                    return Json(FailedDetail(store, failed));
                }

                return conversation == null ? NotFound("conversation") : Json(Detail(store, conversation));
            }));

            // close or reopen: {"status":"closed"|"open"}
            app.MapPut("api/conversations/{id}/assignment", async (HttpRequest request, string id) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return WithConversation(store, request, id, (user, conversation) =>
                {
                    var status = (string)body?["status"];
                    if (status != "open" && status != "closed")
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Unknown status " + status);
                    }

                    conversation["status"] = status;
                    ((JsonArray)conversation["statusChangeLog"]).Add(new JsonObject
                    {
                        ["clinicianId"] = (string)user["memberId"],
                        ["title"] = string.Empty,
                        ["firstName"] = (string)user["firstName"],
                        ["lastName"] = (string)user["lastName"],
                        ["changedAt"] = Now(),
                        ["changedTo"] = status,
                    });
                    return Json(new JsonObject
                    {
                        ["conversationId"] = id,
                        ["status"] = status,
                        ["statusChangeLog"] = conversation["statusChangeLog"].DeepClone(),
                    });
                });
            });

            // where a message stands in the patient record: {"clinicalRecordStatus":"saving"|"saved"|"not saved"}; the path keeps its "{0}"
            app.MapPut("api/conversations/{id}/assignment/messages/{messageId}/status", async (HttpRequest request, string messageId) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return AsSignedInUser(store, request, user =>
                {
                    var message = store.Items("conversations").Select(c => FindMessage(c, messageId)).FirstOrDefault(m => m != null);
                    if (message == null)
                    {
                        return NotFound("message");
                    }

                    var status = (string)body?["clinicalRecordStatus"];
                    message["clinicalRecordStatus"] = status;
                    message["clinicalRecordStatusUpdate"] = status != "saved" ? null : new JsonObject
                    {
                        ["clinicianId"] = (string)user["memberId"],
                        ["firstName"] = (string)user["firstName"],
                        ["lastName"] = (string)user["lastName"],
                        ["changedAt"] = Now(),
                    };
                    return Json(message.DeepClone());
                });
            });

            app.MapPost("api/conversations/{id}/read", (HttpRequest request, string id) => WithConversation(store, request, id, (user, conversation) =>
            {
                conversation["isRead"] = true;
                foreach (var message in ((JsonArray)conversation["messages"]).Where(m => (string)m["authorType"] == "patient" && m["readAt"] == null))
                {
                    message["readAt"] = Now();
                    message["readById"] = int.Parse((string)user["memberId"]);
                    message["readByName"] = UserName(user);
                }

                return Results.Ok();
            }));

            // cancel a scheduled message
            app.MapDelete("api/conversations/{id}", (HttpRequest request, string id) => WithConversation(store, request, id, (user, conversation) =>
            {
                if ((string)conversation["status"] != "scheduled")
                {
                    return BackendStore.Error(StatusCodes.Status409Conflict, "ERROR_CODE_7", "Only a scheduled message can be cancelled");
                }

                store.Items("conversations").Remove(conversation);
                return Results.Ok();
            }));

            foreach (var (kind, idField) in new[] { ("user", "userId"), ("team", "teamId") })
            {
                app.MapMethods($"api/conversations/{{id}}/{kind}", new[] { "POST", "DELETE" }, async (HttpRequest request, string id) =>
                {
                    var body = await BackendStore.ReadJsonAsync(request);
                    return WithConversation(store, request, id, (user, conversation) =>
                        Assign(store, (JsonObject)conversation["assigned"], kind, body?[idField]?.ToString(), HttpMethods.IsPost(request.Method)));
                });
            }

            // a questionnaire's answers filed in the patient record: {messageId}
            app.MapPost("api/clinical-questionnaire-responses", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return AsSignedInUser(store, request, user =>
                {
                    var conversation = store.Items("conversations").FirstOrDefault(c => c["pq"] != null && FindMessage(c, (string)body?["messageId"]) != null);
                    if (conversation == null)
                    {
                        return NotFound("questionnaire");
                    }

                    conversation["pq"]["clinicalRecordStatus"] = "saved";
                    return Results.Ok();
                });
            });
        }

        /// <summary>
        /// Appends a message from <paramref name="user"/> to the patient's latest open conversation, or to a new one (always
        /// a new one for a scheduled message, which stays unsent). Returns the message; the caller may add its attachments.
        /// Call it under store.Sync.
        /// </summary>
        public static JsonObject AddOutgoingMessage(this BackendStore store, JsonObject user, int patientId, string messageText, string channel, string scheduledAt = null)
        {
            var patient = store.Items("patients").First(p => (int)p["id"] == patientId);
            var conversation = scheduledAt != null ? null : store.Items("conversations")
                .LastOrDefault(c => (int)c["patientId"] == patientId && (string)c["status"] == "open");
            if (conversation == null)
            {
                conversation = new JsonObject
                {
                    ["id"] = "c-" + store.NewId(),
                    ["patientId"] = patientId,
                    ["status"] = scheduledAt != null ? "scheduled" : "open",
                    ["type"] = "message",
                    ["isRead"] = true,
                    ["createdById"] = (string)user["memberId"],
                    ["assigned"] = new JsonObject { ["users"] = new JsonArray(), ["teams"] = new JsonArray() },
                    ["statusChangeLog"] = new JsonArray(),
                    ["messages"] = new JsonArray(),
                };
                store.Items("conversations").Add(conversation);
            }

            var message = new JsonObject
            {
                ["id"] = "m-" + store.NewId(),
                ["authorType"] = "clinician",
                ["authorTitle"] = string.Empty,
                ["authorFirstName"] = (string)user["firstName"],
                ["authorLastName"] = (string)user["lastName"],
                ["messageText"] = messageText,
                ["createdAt"] = Now(),
                ["sentAt"] = scheduledAt ?? Now(),
                ["clinicalRecordStatus"] = "not saved",
                ["attachments"] = new JsonArray(),
                ["sentViaChannel"] = channel,
                ["deliveryStatus"] = scheduledAt != null ? "scheduled" : "sent",
                ["recipientPhoneNumber"] = channel == "sms" ? (string)patient["mobileNumber"] : null,
                ["recipientEmailAddress"] = channel == "email" ? (string)patient["email"] : null,
            };
            ((JsonArray)conversation["messages"]).Add(message);
            return message;
        }

        /// <summary>Runs <paramref name="handle"/> under the store's lock for the signed-in user; 401 when nobody is.</summary>
        internal static IResult AsSignedInUser(BackendStore store, HttpRequest request, Func<JsonObject, IResult> handle)
        {
            lock (store.Sync)
            {
                var user = store.SignedInUser(request);
                return user == null ? BackendStore.NotSignedIn() : handle(user);
            }
        }

        /// <summary>One page (query "page", from 1) of <paramref name="items"/>, shaped by <paramref name="shape"/>(items, page, pages, total).</summary>
        internal static IResult Page(IEnumerable<JsonNode> items, IQueryCollection query, Func<JsonNode, JsonNode> item, Func<JsonArray, int, int, int, JsonObject> shape)
        {
            var all = items.ToList();
            var pages = Math.Max(1, (all.Count + PageSize - 1) / PageSize);
            var page = int.TryParse(query["page"], out var asked) && asked > 1 ? asked : 1;
            var onPage = all.Skip((page - 1) * PageSize).Take(PageSize).Select(item).ToArray();
            return Json(shape(new JsonArray(onPage), page, pages, all.Count));
        }

        /// <summary>Adds or removes (<paramref name="add"/>) the user or team <paramref name="id"/> in an "assigned" object.</summary>
        internal static IResult Assign(BackendStore store, JsonObject assigned, string kind, string id, bool add)
        {
            var known = kind == "user"
                ? store.Items("users").Where(u => (string)u["memberId"] == id).Select(u => new JsonObject { ["id"] = id, ["name"] = UserName(u) })
                : store.Items("teams").Where(t => (string)t["id"] == id).Select(t => (JsonObject)t.DeepClone());
            var entry = known.FirstOrDefault();
            if (entry == null)
            {
                return NotFound(kind);
            }

            var list = (JsonArray)assigned[kind + "s"];
            foreach (var old in list.Where(e => (string)e["id"] == id).ToList())
            {
                list.Remove(old);
            }

            if (add)
            {
                list.Add(entry);
            }

            return Results.Ok();
        }

        internal static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

        internal static IResult NotFound(string what) => BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_7", $"No such {what}");

        internal static string Now() => DateTime.UtcNow.ToString("o");

        internal static string UserName(JsonNode user) => $"{(string)user["firstName"]} {(string)user["lastName"]}";

        internal static JsonNode Patient(BackendStore store, JsonNode patientId)
            => store.Items("patients").FirstOrDefault(p => (int)p["id"] == (int)patientId);

        private static IResult WithConversation(BackendStore store, HttpRequest request, string id, Func<JsonObject, JsonObject, IResult> handle)
            => AsSignedInUser(store, request, user =>
            {
                var conversation = store.Items("conversations").FirstOrDefault(c => (string)c["id"] == id);
                return conversation == null ? NotFound("conversation") : handle(user, (JsonObject)conversation);
            });

        private static JsonNode FindMessage(JsonNode conversation, string messageId)
            => ((JsonArray)conversation["messages"]).FirstOrDefault(m => (string)m["id"] == messageId);

        private static JsonNode Last(JsonNode conversation) => ((JsonArray)conversation["messages"]).LastOrDefault();

        private static bool HasReply(JsonNode conversation) => ((JsonArray)conversation["messages"]).Any(m => (string)m["authorType"] == "patient");

        private static bool IsListed(JsonNode c, JsonObject user, IQueryCollection query)
        {
            var status = (string)c["status"];
            var statusMatches = (string)query["status"] switch
            {
                null => HasReply(c),
                "sent" => status != "scheduled" && !HasReply(c),
                var asked => status == asked,
            };
            var assignedTo = (string)query["assignedTo"];
            return statusMatches
                && (query["type"].Count == 0 || (string)c["type"] == query["type"])
                && (query["isRead"].Count == 0 || ((bool)c["isRead"]).ToString().ToLowerInvariant() == query["isRead"])
                && (assignedTo == null || new[] { "users", "teams" }.Any(k => ((JsonArray)c["assigned"][k]).Any(a => (string)a["id"] == assignedTo)))
                && (query["pqTemplateId"].Count == 0 || c["pq"]?["templateId"]?.ToString() == query["pqTemplateId"])
                && ((string)query["scope"] != "clinician" || (string)c["createdById"] == (string)user["memberId"]);
        }

        /// <summary>A list item of the in-tray.</summary>
        private static JsonNode Summary(BackendStore store, JsonNode c)
        {
            var patient = Patient(store, c["patientId"]);
            var messages = (JsonArray)c["messages"];
            var lastSent = messages.LastOrDefault(m => (string)m["authorType"] == "clinician");
            return new JsonObject
            {
                ["conversationId"] = (string)c["id"],
                ["patientId"] = ((int)c["patientId"]).ToString(),
                ["patientTitle"] = (string)patient["title"],
                ["patientFirstName"] = (string)patient["firstName"],
                ["patientLastName"] = (string)patient["surname"],
                ["recentMessageAt"] = (string)messages.Last()["createdAt"],
                ["recentMessagePreview"] = (string)messages.Last()["messageText"],
                ["originalMessageAt"] = (string)messages.First()["createdAt"],
                ["originalMessagePreview"] = (string)messages.First()["messageText"],
                ["deliveryStatus"] = (string)lastSent?["deliveryStatus"],
                ["deliveryTime"] = (string)lastSent?["deliveryTime"],
                ["status"] = (string)c["status"],
                ["isRead"] = (bool)c["isRead"],
                ["has_video"] = c["video"] != null,
                ["pq"] = c["pq"] == null ? null : new JsonObject(),
            };
        }

        /// <summary>A failed message as its details view reads it: its patient and the message that was not delivered.</summary>
        private static JsonNode FailedDetail(BackendStore store, JsonNode failed)
        {
            var detail = Detail(store, new JsonObject
            {
                ["patientId"] = int.Parse((string)failed["patientId"]),
                ["isRead"] = true,
                ["assigned"] = new JsonObject { ["users"] = new JsonArray(), ["teams"] = new JsonArray() },
                ["statusChangeLog"] = new JsonArray(),
                ["messages"] = new JsonArray(new JsonObject
                {
                    ["id"] = (string)failed["id"],
                    ["authorType"] = "clinician",
                    ["authorFirstName"] = (string)failed["sender"],
                    ["messageText"] = (string)failed["body"],
                    ["createdAt"] = (string)failed["sent_at"],
                    ["sentAt"] = (string)failed["sent_at"],
                    ["clinicalRecordStatus"] = "not saved",
                    ["attachments"] = new JsonArray(),
                    ["sentViaChannel"] = "sms",
                    ["deliveryStatus"] = "failed",
                    ["recipientPhoneNumber"] = (string)failed["mobile"],
                }),
            });
            detail["reset_allowed"] = !(bool)failed["done"];
            return detail;
        }

        /// <summary>A conversation as its details view reads it.</summary>
        private static JsonNode Detail(BackendStore store, JsonNode c)
        {
            var patient = Patient(store, c["patientId"]);
            var messages = ((JsonArray)c["messages"]).Select(m =>
            {
                var message = m.DeepClone();
                message["assigned"] = c["assigned"].DeepClone();
                return message;
            });
            return new JsonObject
            {
                ["patient"] = new JsonObject
                {
                    ["nhsNumber"] = (string)patient["nhsNumber"],
                    ["clinicalSystemId"] = (string)patient["clinicalSystemId"],
                    ["dateOfBirth"] = (string)patient["dateOfBirth"],
                    ["gender"] = (string)patient["gender"],
                },
                ["messages"] = new JsonArray(messages.ToArray()),
                ["statusChangeLog"] = c["statusChangeLog"].DeepClone(),
                ["video_data"] = c["video"]?.DeepClone(),
                ["selfbook"] = c["selfbook"]?.DeepClone(),
                ["pq"] = c["pq"]?.DeepClone(),
                ["isRead"] = (bool)c["isRead"],
                ["resend_allowed"] = false,
                ["reset_allowed"] = false,
            };
        }
    }
}
