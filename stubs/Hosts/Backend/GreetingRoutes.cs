// Stands in for the talnoVik greetings and signatures service: each user's message greetings and signature.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class GreetingRoutes
    {
        private const string SignatureType = "UserSignature";

        public static void Map(WebApplication app, BackendStore store)
        {
            // the toolbar has asked for the list with GET and with POST
            app.MapMethods("api/greetings-and-signatures", new[] { "GET", "POST" }, (HttpRequest request) => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var items = store.Items("greetings").Where(i => (string)i["username"] == (string)user["username"]).ToList();
                return InTrayRoutes.Json(new JsonObject
                {
                    ["greetings"] = new JsonArray(items.Where(i => !IsSignature(i)).Select(Item).ToArray()),
                    ["signatures"] = new JsonArray(items.Where(IsSignature).Select(Item).ToArray()),
                });
            }));

            app.MapPost("api/greetings", (HttpRequest request) => SaveAsync(store, request, null, signature: false));
            app.MapPut("api/greetings/{id:int}", (HttpRequest request, int id) => SaveAsync(store, request, id, signature: false));
            app.MapPost("api/signatures", (HttpRequest request) => SaveAsync(store, request, null, signature: true));
            app.MapPut("api/signatures/{id:int}", (HttpRequest request, int id) => SaveAsync(store, request, id, signature: true));
        }

        /// <summary>Adds (no id) or changes the signed-in user's greeting or signature; answers {"greetings": true, "data": item}.</summary>
        private static async Task<IResult> SaveAsync(BackendStore store, HttpRequest request, int? id, bool signature)
        {
            var body = await BackendStore.ReadJsonAsync(request);
            return InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var itemType = (string)body?["itemType"];
                if (string.IsNullOrEmpty(itemType) || (itemType == SignatureType) != signature)
                {
                    return BackendStore.Error(StatusCodes.Status400BadRequest, "ERROR_CODE_7", "Unknown greeting or signature type " + itemType);
                }

                JsonNode item;
                if (id == null)
                {
                    item = new JsonObject { ["id"] = store.NewId(), ["username"] = (string)user["username"] };
                    store.Items("greetings").Add(item);
                }
                else
                {
                    item = store.Items("greetings").FirstOrDefault(i => (int)i["id"] == id && (string)i["username"] == (string)user["username"]);
                    if (item == null)
                    {
                        return BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_7", "Greeting or signature not found");
                    }
                }

                item["itemType"] = itemType;
                item["itemContent"] = (string)body["itemContent"];
                item["hasAutomaticPlaceholders"] = (bool?)body["hasAutomaticPlaceholders"] ?? false;
                return InTrayRoutes.Json(new JsonObject { ["greetings"] = true, ["data"] = Item(item) });
            });
        }

        private static bool IsSignature(JsonNode item) => (string)item["itemType"] == SignatureType;

        private static JsonNode Item(JsonNode item) => new JsonObject
        {
            ["id"] = (int)item["id"],
            ["itemType"] = (string)item["itemType"],
            ["itemContent"] = (string)item["itemContent"],
            ["hasAutomaticPlaceholders"] = (bool)item["hasAutomaticPlaceholders"],
        };
    }
}
