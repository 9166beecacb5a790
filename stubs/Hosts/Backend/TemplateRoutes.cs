// Stands in for the talnoVik template service: message templates and their categories, template import,
// questionnaire (PQ) templates and viewer, campaign templates.
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class TemplateRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("api/templates", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                string type = request.Query["type"];
                var templates = store.Items("templates").Where(t => type == null || (string)t["type"] == type).Select(t => Template(store, t));
                return InTrayRoutes.Json(new JsonObject { ["templates"] = new JsonArray(templates.ToArray()) });
            }));

            app.MapGet("api/templates/{id:int}", (HttpRequest request, int id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var template = Find(store, "templates", id);
                return template == null ? NotFound("Template") : InTrayRoutes.Json(new JsonObject { ["template"] = Template(store, template) });
            }));

            app.MapPost("api/templates", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    if (Find(store, "templatecategories", (int?)body?["categoryId"] ?? 0) == null)
                    {
                        return NotFound("Template category");
                    }

                    var id = store.NewId();
                    store.Items("templates").Add(Stored(id, body));
                    return Results.Json(new { id = id.ToString() });
                });
            });

            app.MapPut("api/templates/{id:int}", async (HttpRequest request, int id) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var templates = store.Items("templates");
                    var template = Find(store, "templates", id);
                    if (template == null)
                    {
                        return NotFound("Template");
                    }

                    var updated = Stored(id, body);
                    templates[templates.IndexOf(template)] = updated;
                    return InTrayRoutes.Json(new JsonObject { ["template"] = Template(store, updated) });
                });
            });

            app.MapDelete("api/templates/{id:int}", (HttpRequest request, int id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var template = Find(store, "templates", id);
                if (template == null)
                {
                    return NotFound("Template");
                }

                store.Items("templates").Remove(template);
                return Results.Json(new { });
            }));

            // each template lands in the category named by id, else by name (made if missing); a name already in that category fails
            app.MapPost("api/templates/import", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request) as JsonArray;
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var succeeded = new JsonArray();
                    var failed = new JsonArray();
                    foreach (var item in body ?? new JsonArray())
                    {
                        var name = ((string)item["name"])?.Trim();
                        var isBatch = (bool?)item["isBatch"] ?? false;
                        var category = Find(store, "templatecategories", (int?)item["categoryId"] ?? 0) ?? CategoryNamed(store, (string)item["categoryName"], (string)item["type"]);
                        string result;
                        if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace((string)item["body"]) || category == null)
                        {
                            result = "invalid";
                        }
                        else if (store.Items("templates").Any(t => (int)t["categoryId"] == (int)category["id"] && string.Equals((string)t["name"], name, StringComparison.OrdinalIgnoreCase)))
                        {
                            result = "duplicate";
                        }
                        else
                        {
                            var stored = Stored(store.NewId(), item);
                            stored["name"] = name;
                            stored["categoryId"] = (int)category["id"];
                            store.Items("templates").Add(stored);
                            result = "imported";
                        }

                        (result == "imported" ? succeeded : failed).Add(new JsonObject { ["name"] = name, ["result"] = result, ["isBatch"] = isBatch });
                    }

                    return InTrayRoutes.Json(new JsonObject { ["succeeded"] = succeeded, ["failed"] = failed });
                });
            });

            app.MapGet("api/templates/campaigns", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(new JsonObject { ["templates"] = store.Items("campaigntemplates").DeepClone() })));

            app.MapGet("api/template-categories", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                string type = request.Query["type"];
                var categories = store.Items("templatecategories").Where(c => type == null || (string)c["type"] == type).Select(c => Category(store, c));
                return InTrayRoutes.Json(new JsonObject { ["templateCategories"] = new JsonArray(categories.ToArray()) });
            }));

            // a category of that name and type that is there already is answered as it stands
            app.MapPost("api/template-categories", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var name = ((string)body?["name"])?.Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "A category needs a name");
                    }

                    var existing = store.Items("templatecategories").FirstOrDefault(c => SameCategory(c, name, (string)body["type"]));
                    var category = existing ?? CategoryNamed(store, name, (string)body["type"]);
                    return InTrayRoutes.Json(new JsonObject { ["templateCategory"] = Category(store, category), ["xreason"] = existing == null ? null : "exists" });
                });
            });

            app.MapPut("api/template-categories/{id:int}", async (HttpRequest request, int id) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var category = Find(store, "templatecategories", id);
                    if (category == null)
                    {
                        return NotFound("Template category");
                    }

                    category["name"] = (string)body?["name"] ?? (string)category["name"];
                    category["type"] = (string)body?["type"] ?? (string)category["type"];
                    return InTrayRoutes.Json(new JsonObject { ["templateCategory"] = Category(store, category) });
                });
            });

            // a category is deleted only once no template is left in it
            app.MapDelete("api/template-categories/{id:int}", (HttpRequest request, int id) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var category = Find(store, "templatecategories", id);
                if (category == null)
                {
                    return NotFound("Template category");
                }

                if (store.Items("templates").Any(t => (int)t["categoryId"] == id))
                {
                    return BackendStore.Error(StatusCodes.Status409Conflict, "ERROR_CODE_7", "The category still holds templates");
                }

                store.Items("templatecategories").Remove(category);
                return Results.Json(new { });
            }));

            app.MapGet("api/clinical-questionnaire-templates", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(store.Items("pqtemplates").DeepClone())));

            app.MapGet("viewer/questionnaire", (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
                InTrayRoutes.Json(new JsonObject { ["pq-url"] = $"{request.Scheme}://{request.Host}/viewer/" })));

            // the viewer's pages: its root (a browser keeps "#/questionnaire/<id>" to itself) and its list; opened in a browser, without a token
            foreach (var page in new[] { "viewer/", "viewer/questionnaires" })
            {
                app.MapGet(page, () =>
                {
                    lock (store.Sync)
                    {
                        var names = store.Items("pqtemplates").Select(q => $"<li>{WebUtility.HtmlEncode((string)q["name"])}</li>");
                        return Results.Content($"<html><body><h1>Patient questionnaires</h1><ul>{string.Concat(names)}</ul></body></html>", "text/html");
                    }
                });
            }
        }

        private static IResult NotFound(string what) => BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_7", what + " not found");

        private static JsonNode Find(BackendStore store, string items, int id) => store.Items(items).FirstOrDefault(i => (int)i["id"] == id);

        private static bool SameCategory(JsonNode category, string name, string type)
            => string.Equals((string)category["name"], name?.Trim(), StringComparison.OrdinalIgnoreCase) && (type == null || (string)category["type"] == type);

        /// <summary>The category of that name (and type), made if there is none; null without a name.</summary>
        private static JsonNode CategoryNamed(BackendStore store, string name, string type)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var category = store.Items("templatecategories").FirstOrDefault(c => SameCategory(c, name, type));
            if (category == null)
            {
                category = new JsonObject { ["id"] = store.NewId(), ["name"] = name.Trim(), ["type"] = type ?? "user" };
                store.Items("templatecategories").Add(category);
            }

            return category;
        }

        /// <summary>A template as it is kept, from the fields the client sends.</summary>
        private static JsonObject Stored(int id, JsonNode body) => new JsonObject
        {
            ["id"] = id,
            ["name"] = (string)body?["name"],
            ["type"] = (string)body?["type"],
            ["body"] = (string)body?["body"],
            ["categoryId"] = (int?)body?["categoryId"] ?? 0,
            ["pqTemplateId"] = (int?)body?["pqTemplateId"],
            ["code"] = (string)body?["code"],
            ["term"] = (string)body?["term"],
            ["canReply"] = (bool?)body?["canReply"] ?? false,
            ["includeSelfbook"] = (bool?)body?["includeSelfbook"] ?? false,
            ["note"] = (string)body?["note"],
        };

        private static JsonNode Template(BackendStore store, JsonNode template)
        {
            var sent = template.DeepClone();
            sent["categoryName"] = (string)Find(store, "templatecategories", (int)template["categoryId"])?["name"];
            return sent;
        }

        private static JsonNode Category(BackendStore store, JsonNode category)
        {
            var sent = category.DeepClone();
            sent["templateCount"] = store.Items("templates").Count(t => (int)t["categoryId"] == (int)category["id"]);
            return sent;
        }
    }
}
