// Stands in for the NHS website content API (under nhs-api/, with the practice's content API key) and the NHS website's
// condition pages (under nhs/) that its links point to; the conditions are the seed's (Seed/nhsConditions.json).
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class NhsRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // the conditions whose name starts with q: {significantLink:[{name,url}]}, the url on the API's host
            app.MapGet("nhs-api/search/conditions", (HttpRequest request, string q) =>
            {
                lock (store.Sync)
                {
                    if ((string)request.Headers["apikey"] != (string)store.Object("practice")["GlobalSystemSettings"]["NHSContentApiKey"])
                    {
                        return Results.Json(new { message = "Access denied due to invalid subscription key" }, statusCode: StatusCodes.Status401Unauthorized);
                    }

                    var found = store.Items("nhsConditions")
                        .Where(c => !string.IsNullOrEmpty(q) && ((string)c["name"]).StartsWith(q.Trim(), StringComparison.OrdinalIgnoreCase))
                        .Select(c => (JsonNode)new JsonObject { ["name"] = (string)c["name"], ["url"] = $"{request.Scheme}://{request.Host}/nhs-api/conditions/{(string)c["slug"]}/" });
                    return InTrayRoutes.Json(new JsonObject { ["significantLink"] = new JsonArray(found.ToArray()) });
                }
            });

            app.MapGet("nhs/conditions/{slug}", (string slug) =>
            {
                lock (store.Sync)
                {
                    var condition = store.Items("nhsConditions").FirstOrDefault(c => (string)c["slug"] == slug);
                    return condition == null
                        ? Results.NotFound()
                        : Results.Content($"<html><body><h1>{WebUtility.HtmlEncode((string)condition["name"])}</h1><p>{WebUtility.HtmlEncode((string)condition["description"])}</p></body></html>", "text/html");
                }
            });
        }
    }
}
