// Stands in for the talnoVik practice service: practice information and settings, the toolbar version check, and the update versions a toolbar reports available.
using System;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class PracticeRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("Practice/PracticeInfo", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(store.Object("practice"))));

            app.MapPost("Practice/UpdateVersionAvailable", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    store.Items("updatesavailable").Add(new JsonObject { ["version"] = (string)body?["version"] });
                    return Results.Ok();
                });
            });

            app.MapGet("Mobile/VersionCheck2/{version}", (string version) =>
            {
                lock (store.Sync)
                {
                    var check = store.Object("versioncheck");
                    var minVersion = (string)check["minVersion"];
                    if (!Version.TryParse(version, out var asked))
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Unknown version " + version);
                    }

                    var disabled = asked < Version.Parse(minVersion);
                    return Results.Json(new { disabled, message = disabled ? (string)check["message"] : string.Empty, minVersion });
                }
            });
        }
    }
}
