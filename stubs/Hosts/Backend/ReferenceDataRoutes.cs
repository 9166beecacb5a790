// Stands in for the talnoVik reference data service: the practice's users and teams (seed: Seed/teams.json) and the
// coded terms a message can be filed with (seed: Seed/codedTerms.json).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class ReferenceDataRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("api/conversations/assignments", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(UsersAndTeams(store))));

            // a term that holds the search text, or a code that starts with it
            app.MapGet("api/coded-terms", (HttpRequest request, string searchText) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var text = (searchText ?? string.Empty).Trim();
                var found = store.Items("codedTerms").Where(t => text.Length > 0
                    && (((string)t["term"]).Contains(text, StringComparison.OrdinalIgnoreCase) || ((string)t["code"]).StartsWith(text)));
                return InTrayRoutes.Json(new JsonObject { ["results"] = new JsonArray(found.Select(t => t.DeepClone()).ToArray()) });
            }));
        }

        /// <summary>{users:[{id,name}], teams:[{id,name}]}: who a conversation or triage request can be assigned to.</summary>
        public static JsonObject UsersAndTeams(BackendStore store) => new JsonObject
        {
            ["users"] = new JsonArray(store.Items("users").Select(u => (JsonNode)new JsonObject { ["id"] = (string)u["memberId"], ["name"] = InTrayRoutes.UserName(u) }).ToArray()),
            ["teams"] = new JsonArray(store.Items("teams").Select(t => t.DeepClone()).ToArray()),
        };
    }
}
