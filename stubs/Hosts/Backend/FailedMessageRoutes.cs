// Stands in for the talnoVik failed-message service: messages the gateway could not deliver (seed: Seed/failedMessages.json),
// their list, done status and sending them again.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class FailedMessageRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // ?page=N&status=open|done
            app.MapGet("api/failed-messages", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var done = (string)request.Query["status"] == "done";
                var found = store.Items("failedMessages").Where(f => (bool)f["done"] == done).OrderByDescending(f => (string)f["sent_at"]);
                return InTrayRoutes.Page(found, request.Query, f => f.DeepClone(), (items, page, pages, total) => new JsonObject
                {
                    ["data"] = items,
                    ["page"] = page,
                    ["pages"] = pages,
                    ["total"] = total,
                });
            }));

            app.MapPut("api/failed-messages/{id}/done-status", (HttpRequest request, string id) => WithFailedMessage(store, request, id, (user, failed) =>
            {
                failed["done"] = !(bool)failed["done"];
                return Results.Ok();
            }));

            // sends the message again, by SMS, into the patient's conversation
            app.MapPost("api/failed-messages/{id}/retry", (HttpRequest request, string id) => WithFailedMessage(store, request, id, (user, failed) =>
            {
                var patientId = int.Parse((string)failed["patientId"]);
                if (string.IsNullOrEmpty((string)InTrayRoutes.Patient(store, patientId)["mobileNumber"]))
                {
                    return BackendStore.Error(StatusCodes.Status422UnprocessableEntity, "ERROR_CODE_4", "The patient has no mobile number");
                }

                store.AddOutgoingMessage(user, patientId, (string)failed["body"], "sms");
                failed["retriedAt"] = InTrayRoutes.Now();
                return Results.Ok();
            }));
        }

        private static IResult WithFailedMessage(BackendStore store, HttpRequest request, string id, Func<JsonObject, JsonObject, IResult> handle)
            => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var failed = store.Items("failedMessages").FirstOrDefault(f => (string)f["id"] == id);
                return failed == null ? InTrayRoutes.NotFound("failed message") : handle(user, (JsonObject)failed);
            });
    }
}
