// Stands in for the talnoVik video consultation service: rooms for a patient invited by message, instant rooms, the
// practice's invite template (seed: Seed/videoInviteTemplate.json), and a plain page at each room's loopback address.
//
// Rooms are kept in the collection "videoRooms": { id "v-…", patientId (null for an instant room), createdById, createdAt };
// a patient's room is also set as the "video" of the conversation the invite went to.
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class VideoRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // {patient_id, message, customPatientPhoneNumber}: the invite goes to the patient by SMS with the guest address,
            // then the template's non-editable line, which the toolbar shows under the message but does not send
            app.MapPost("api/video", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    if (!(bool)store.Object("practice")["VideoEnabled"])
                    {
                        return BackendStore.Error(StatusCodes.Status403Forbidden, "305", "Video consultations are not enabled");
                    }

                    var room = NewRoom(store, request, user, body?["patient_id"]);
                    var text = $"{(string)body?["message"]} {(string)room["guest_video_url"]}".Trim() + "\n" + (string)store.Object("videoInviteTemplate")["nonEditable"];
                    var (message, refusal) = MessagingRoutes.AddToConversation(store, user, body?["patient_id"], text, "sms",
                        (string)body?["customPatientPhoneNumber"], null, null);
                    if (refusal != null)
                    {
                        store.Items("videoRooms").Remove(room);
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "174", "Unable to find a matching patient account");
                    }

                    var conversation = MessagingRoutes.FindOutgoing(store, (string)message["id"]).Conversation;
                    conversation["video"] = new JsonObject { ["guest_video_url"] = (string)room["guest_video_url"], ["clinician_video_url"] = (string)room["clinician_video_url"] };
                    return Results.Json(new { clinician_video_url = (string)room["clinician_video_url"], guest_video_url = (string)room["guest_video_url"], message = text });
                });
            });

            app.MapPost("api/instant-vc/start", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var room = NewRoom(store, request, user, null);
                return Results.Json(new { clinician_video_url = (string)room["clinician_video_url"], guest_video_url = (string)room["guest_video_url"] });
            }));

            app.MapMethods("api/settings/video-invites/template", new[] { "GET", "POST" }, (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(store.Object("videoInviteTemplate").DeepClone())));

            app.MapGet("video/rooms/{id}", (string id, string role) =>
            {
                lock (store.Sync)
                {
                    var room = store.Items("videoRooms").FirstOrDefault(r => (string)r["id"] == id);
                    return room == null
                        ? Results.NotFound()
                        : Results.Content($"<html><body><h1>Video room {WebUtility.HtmlEncode(id)}</h1><p>Joined as {WebUtility.HtmlEncode(role)}.</p></body></html>", "text/html");
                }
            });
        }

        private static JsonObject NewRoom(BackendStore store, HttpRequest request, JsonObject user, JsonNode patientId)
        {
            var id = "v-" + store.NewId();
            var address = $"{request.Scheme}://{request.Host}/video/rooms/{id}";
            var room = new JsonObject
            {
                ["id"] = id,
                ["patientId"] = patientId?.DeepClone(),
                ["createdById"] = (string)user["memberId"],
                ["createdAt"] = InTrayRoutes.Now(),
                ["clinician_video_url"] = address + "?role=clinician",
                ["guest_video_url"] = address + "?role=guest",
            };
            store.Items("videoRooms").Add(room);
            return room;
        }
    }
}
