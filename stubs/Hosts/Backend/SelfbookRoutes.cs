// Stands in for the talnoVik self-book service: the practice's bookable slot types and the staff who hold their slots
// (seed: Seed/slotTypes.json), and self-book messages, which invite a patient to book one of those slots.
//
// A self-book message is an outgoing message of the patient's conversation (MessagingRoutes.AddToConversation) ending in
// the patient's booking link; the conversation's "selfbook" names the slot type, the message's "selfbook" the booking:
// { bookingId, slotTypeId, appointmentType, staff:[csid] }.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class SelfbookRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("api/selfbook-slot-types", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(new JsonObject
                {
                    ["results"] = new JsonArray(store.Items("slotTypes").Select(t =>
                    {
                        var listed = (JsonObject)t.DeepClone();
                        listed.Remove("staff");
                        return (JsonNode)listed;
                    }).ToArray()),
                })));

            app.MapGet("api/selfbook-slot-types/{id}/staff", (HttpRequest request, string id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var slotType = SlotType(store, id);
                return slotType == null
                    ? InTrayRoutes.NotFound("slot type")
                    : InTrayRoutes.Json(new JsonObject { ["results"] = slotType["staff"].DeepClone() });
            }));

            // the path keeps its "{0}"; the body names the patient, slot type, staff and when the message goes
            app.MapPost("api/selfbook/{id}/bookings", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var slotType = SlotType(store, body?["slotTypeId"]?.ToString());
                    if (slotType == null)
                    {
                        return InTrayRoutes.NotFound("slot type");
                    }

                    var staff = ((JsonArray)slotType["staff"]).Select(s => (int)s["csid"]).ToList();
                    var asked = body["staffFilter"] is JsonArray filter ? filter.Select(s => (int)s).ToList() : staff;
                    if (asked.Count == 0 || asked.Any(s => !staff.Contains(s)))
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "No such staff member for the slot type");
                    }

                    if ((int)slotType["slotsAvailable"] <= (int)slotType["booked"])
                    {
                        return BackendStore.Error(StatusCodes.Status409Conflict, "309", "No slot availability");
                    }

                    var bookingId = "b-" + store.NewId();
                    var text = $"{(string)body["messageText"]} {request.Scheme}://{request.Host}/selfbook/{bookingId}".Trim();
                    var (message, refusal) = MessagingRoutes.AddToConversation(store, user, body["patientId"], text, MessagingRoutes.Channel(body["preferredChannel"]),
                        (string)body["customMobileNumber"], null, MessagingRoutes.ScheduledAt(body["dateSend"]));
                    if (refusal != null)
                    {
                        return refusal;
                    }

                    message["selfbook"] = new JsonObject
                    {
                        ["bookingId"] = bookingId,
                        ["slotTypeId"] = (int)slotType["Id"],
                        ["appointmentType"] = (string)body["appointmentType"],
                        ["staff"] = new JsonArray(asked.Select(s => (JsonNode)s).ToArray()),
                    };
                    MessagingRoutes.FindOutgoing(store, (string)message["id"]).Conversation["selfbook"] = new JsonObject
                    {
                        ["appointment_type"] = (string)body["appointmentType"],
                        ["slot_type"] = (string)body["customSlotTypeName"] ?? (string)slotType["FriendlyName"],
                        ["slot_type_id"] = (int)slotType["Id"],
                    };
                    return Results.Json(new { messageId = (string)message["id"] });
                });
            });
        }

        private static JsonNode SlotType(BackendStore store, string id) => store.Items("slotTypes").FirstOrDefault(t => ((int)t["Id"]).ToString() == id);
    }
}
