// Stands in for the talnoVik address book: the practice's clinician contacts, people and organisations (seed:
// Seed/contacts.json), listed in full or found by the ODS code of their organisation.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class ContactRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("api/contacts/list", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var contacts = store.Object("contacts");
                return InTrayRoutes.Json(new JsonObject
                {
                    ["individual"] = new JsonArray(contacts["individual"].AsArray().Select(c => (JsonNode)new JsonObject
                    {
                        ["id"] = (string)c["id"],
                        ["firstName"] = (string)c["firstName"],
                        ["lastName"] = (string)c["lastName"],
                        ["emailAddress"] = (string)c["emailAddress"],
                    }).ToArray()),
                    ["organisation"] = new JsonArray(contacts["organisation"].AsArray().Select(c => (JsonNode)new JsonObject
                    {
                        ["id"] = (string)c["id"],
                        ["organisation"] = (string)c["organisation"],
                        ["emailAddress"] = (string)c["emailAddress"],
                    }).ToArray()),
                });
            }));

            // every contact, person or organisation, whose organisation has that ODS code: [{id,name,emailAddress}]
            app.MapPost("api/contacts/ods-code/{code}", (HttpRequest request, string code) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(new JsonArray(All(store)
                    .Where(c => string.Equals((string)c["odsCode"], code.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Select(c => (JsonNode)new JsonObject { ["id"] = (string)c["id"], ["name"] = Name(c), ["emailAddress"] = (string)c["emailAddress"] })
                    .ToArray()))));
        }

        /// <summary>The contact (person or organisation) with that id, or null.</summary>
        public static JsonNode Find(BackendStore store, string id) => All(store).FirstOrDefault(c => (string)c["id"] == id);

        private static JsonNode[] All(BackendStore store)
        {
            var contacts = store.Object("contacts");
            return contacts["individual"].AsArray().Concat(contacts["organisation"].AsArray()).ToArray();
        }

        private static string Name(JsonNode contact)
            => (string)contact["organisation"] ?? $"{(string)contact["firstName"]} {(string)contact["lastName"]}";
    }
}
