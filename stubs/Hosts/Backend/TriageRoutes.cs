// Stands in for the talnoVik triage service: patients' requests (seed: Seed/triage.json), their list, details, notes,
// assignment, flag, done status and replies to the patient (files kept in the collection "files").
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class TriageRoutes
    {
        private static readonly string[] FlagStatuses = { "Normal", "HighPriority", "Urgent" };

        public static void Map(WebApplication app, BackendStore store)
        {
            // ?scopeFilter=all|clinician|unassigned&page=N&statusFilter=open|closed[&triageType=admin|medical|prescription|unknown]
            app.MapGet("api/triage", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var query = request.Query;
                var found = store.Items("triage").Where(t =>
                    (string)query["scopeFilter"] switch
                    {
                        "clinician" => ((JsonArray)t["assigned"]["users"]).Any(u => (string)u["id"] == (string)user["memberId"]),
                        "unassigned" => !((JsonArray)t["assigned"]["users"]).Any() && !((JsonArray)t["assigned"]["teams"]).Any(),
                        _ => true,
                    }
                    && (t["doneAt"] == null && t["archivedAt"] == null) == ((string)query["statusFilter"] != "closed")
                    && (query["triageType"].Count == 0 || (string)t["requestType"] == query["triageType"]))
                    .OrderByDescending(t => (string)t["createdAt"]);
                return InTrayRoutes.Page(found, query, t => Item(store, t), (items, page, pages, total) => new JsonObject
                {
                    ["items"] = items,
                    ["currentPage"] = page,
                    ["page"] = page,
                    ["pageSize"] = InTrayRoutes.PageSize,
                    ["pageCount"] = pages,
                });
            }));

            app.MapGet("api/triage/{id}", (HttpRequest request, string id) => WithTriage(store, request, id, (user, triage) =>
                InTrayRoutes.Json(Detail(store, triage))));

            app.MapPut("api/triage/{id}/done-status", (HttpRequest request, string id) => WithTriage(store, request, id, (user, triage) =>
            {
                triage["doneAt"] = triage["doneAt"] == null ? InTrayRoutes.Now() : null;
                return Results.Ok();
            }));

            app.MapPut("api/triage/{id}/flag-status", (HttpRequest request, string id, string flagStatus) => WithTriage(store, request, id, (user, triage) =>
            {
                if (!FlagStatuses.Contains(flagStatus))
                {
                    return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Unknown flag status " + flagStatus);
                }

                triage["flagged"] = flagStatus;
                return Results.Ok();
            }));

            // {triageId, noteText}
            app.MapPost("api/triage/{id}/notes", async (HttpRequest request, string id) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return WithTriage(store, request, id, (user, triage) =>
                {
                    var text = (string)body?["noteText"];
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "A note needs a text");
                    }

                    ((JsonArray)triage["notices"]).Add(new JsonObject
                    {
                        ["id"] = "n-" + store.NewId(),
                        ["text"] = text,
                        ["createdAt"] = InTrayRoutes.Now(),
                        ["author"] = InTrayRoutes.UserName(user),
                        ["deletable"] = true,
                    });
                    return Results.Ok();
                });
            });

            app.MapGet("api/triage/{id}/assignments", (HttpRequest request, string id) => WithTriage(store, request, id, (user, triage) =>
                InTrayRoutes.Json(ReferenceDataRoutes.UsersAndTeams(store))));

            foreach (var (kind, idField) in new[] { ("user", "userId"), ("team", "teamId") })
            {
                app.MapMethods($"api/triage/{{id}}/{kind}", new[] { "POST", "DELETE" }, async (HttpRequest request, string id) =>
                {
                    var body = await BackendStore.ReadJsonAsync(request);
                    return WithTriage(store, request, id, (user, triage) =>
                        InTrayRoutes.Assign(store, (JsonObject)triage["assigned"], kind, (string)body?[idField], HttpMethods.IsPost(request.Method)));
                });
            }

            // multipart: triageIdEncoded, messageEncoded, triageReplyRequested, files triageAttachments[i].Value
            app.MapPost("api/triage/{id}/reply", async (HttpRequest request, string id) =>
            {
                var form = await request.ReadFormAsync();
                var files = await Task.WhenAll(form.Files.Select(async f =>
                {
                    using var content = new System.IO.MemoryStream();
                    await f.CopyToAsync(content);
                    return (f.FileName, Bytes: content.ToArray());
                }));
                return WithTriage(store, request, id, (user, triage) =>
                {
                    var attachments = new JsonArray();
                    foreach (var file in files)
                    {
                        var fileId = Guid.NewGuid().ToString();
                        store.Items("files").Add(new JsonObject { ["id"] = fileId, ["fileName"] = file.FileName, ["content"] = Convert.ToBase64String(file.Bytes) });
                        attachments.Add(new JsonObject { ["uuid"] = fileId, ["filename"] = file.FileName, ["description"] = file.FileName, ["expired"] = false });
                    }

                    ((JsonArray)triage["history"]).Add(new JsonObject
                    {
                        ["type"] = "reply",
                        ["text"] = (string)form["messageEncoded"],
                        ["from"] = InTrayRoutes.UserName(user),
                        ["datetime"] = InTrayRoutes.Now(),
                        ["replyRequested"] = (string)form["triageReplyRequested"] == "true",
                        ["attachments"] = attachments,
                    });
                    return Results.Ok();
                });
            });
        }

        private static IResult WithTriage(BackendStore store, HttpRequest request, string id, Func<JsonObject, JsonObject, IResult> handle)
            => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var triage = store.Items("triage").FirstOrDefault(t => (string)t["id"] == id);
                return triage == null ? InTrayRoutes.NotFound("triage request") : handle(user, (JsonObject)triage);
            });

        private static string PatientName(JsonNode patient) => $"{(string)patient["firstName"]} {(string)patient["surname"]}";

        /// <summary>A list item of the triage in-tray.</summary>
        private static JsonNode Item(BackendStore store, JsonNode t) => new JsonObject
        {
            ["id"] = (string)t["id"],
            ["patientName"] = PatientName(InTrayRoutes.Patient(store, t["patientId"])),
            ["requestType"] = (string)t["requestType"],
            ["flagged"] = (string)t["flagged"],
            ["description"] = (string)t["description"],
            ["doneAt"] = (string)t["doneAt"],
            ["archivedAt"] = (string)t["archivedAt"],
            ["createdAt"] = (string)t["createdAt"],
            ["hasAttachments"] = ((JsonArray)t["attachments"]).Any(),
        };

        /// <summary>A triage request as its details view reads it.</summary>
        private static JsonNode Detail(BackendStore store, JsonNode t)
        {
            var patient = InTrayRoutes.Patient(store, t["patientId"]);
            var born = DateTime.Parse((string)patient["dateOfBirth"]);
            var age = DateTime.Today.Year - born.Year - (DateTime.Today.DayOfYear < born.DayOfYear ? 1 : 0);
            return new JsonObject
            {
                ["patient"] = new JsonObject
                {
                    ["title"] = (string)patient["title"],
                    ["name"] = PatientName(patient),
                    ["age"] = age,
                    ["gender"] = (string)patient["gender"],
                    ["dateOfBirth"] = (string)patient["dateOfBirth"],
                    ["patientId"] = ((int)patient["id"]).ToString(),
                    ["nhsNumber"] = (string)patient["nhsNumber"],
                    ["mobileNumber"] = (string)patient["mobileNumber"],
                },
                ["triage"] = new JsonObject
                {
                    ["id"] = (string)t["id"],
                    ["requestType"] = (string)t["requestType"],
                    ["sendAt"] = (string)t["createdAt"],
                    ["flagged"] = (string)t["flagged"],
                    ["topic"] = (string)t["topic"],
                    ["doneAt"] = (string)t["doneAt"],
                    ["archivedAt"] = (string)t["archivedAt"],
                    ["requests"] = t["requests"].DeepClone(),
                    ["history"] = t["history"].DeepClone(),
                },
                ["assigned"] = t["assigned"].DeepClone(),
                ["attachments"] = t["attachments"].DeepClone(),
                ["notices"] = t["notices"].DeepClone(),
                ["readCodes"] = t["readCodes"].DeepClone(),
            };
        }
    }
}
