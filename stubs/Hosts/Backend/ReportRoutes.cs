// Stands in for the talnoVik support service: keeps each support request (logs and error reports) with its files.
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class ReportRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapPost("api/support-requests", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                {
                    return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "A support request is sent as a form");
                }

                var form = await request.ReadFormAsync();
                var files = new JsonArray();
                foreach (var file in form.Files)
                {
                    using var reader = new StreamReader(file.OpenReadStream());
                    files.Add(new JsonObject { ["fileName"] = file.FileName, ["content"] = await reader.ReadToEndAsync() });
                }

                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var id = store.NewId();
                    store.Items("supportrequests").Add(new JsonObject
                    {
                        ["id"] = id,
                        ["username"] = (string)user["username"],
                        ["severity"] = (string)form["severity"],
                        ["errorNumber"] = form.ContainsKey("errorNumber") ? (string)form["errorNumber"] : null,
                        ["files"] = files,
                    });
                    return Results.Json(new { id });
                });
            });
        }
    }
}
