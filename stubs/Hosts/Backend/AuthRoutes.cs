// Stands in for the talnoVik sign-in service: password sign-in, refresh by user reference, sign-out, and the NHSmail
// sign-in page that hands the toolbar a user reference on this machine; mints unsigned JWTs.
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class AuthRoutes
    {
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        /// <summary>Where the toolbar waits for the NHSmail sign-in to come back (LogInViewModel).</summary>
        public const string NhsMailCallback = "http://127.0.0.1:46082/login/";

        public static void Map(WebApplication app, BackendStore store)
        {
            // POST api/sessions is also "send message": this area takes only the bodies that carry a user name
            app.Use(async (context, next) =>
            {
                if (HttpMethods.IsPost(context.Request.Method) && context.Request.Path.Equals("/api/sessions", StringComparison.OrdinalIgnoreCase))
                {
                    context.Request.EnableBuffering();
                    var body = await BackendStore.ReadJsonAsync(context.Request);
                    context.Request.Body.Position = 0;
                    if (body?["username"] != null)
                    {
                        await SignIn(store, body).ExecuteAsync(context);
                        return;
                    }
                }

                await next(context);
            });

            app.MapPost("getForGuid", async (HttpRequest request) => Refresh(store, await BackendStore.ReadJsonAsync(request)));
            app.MapPost("Authentication/PostAuthenticate", async (HttpRequest request) => Refresh(store, await BackendStore.ReadJsonAsync(request)));
            app.MapGet("nhsmail/login", () => Results.Content(
                "<!DOCTYPE html><html><body><form method=\"post\"><p>NHSmail address <input name=\"username\"></p>"
                + "<p>Password <input name=\"password\" type=\"password\"></p><p><button type=\"submit\">Sign in</button></p></form></body></html>",
                "text/html"));
            app.MapPost("nhsmail/login", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (store.Sync)
                {
                    var user = User(store, form["username"], form["password"]);
                    if (user == null)
                    {
                        return Results.Redirect(NhsMailCallback + "?error=" + Uri.EscapeDataString("The NHSmail address or password is wrong"));
                    }

                    var reference = Guid.NewGuid().ToString();
                    store.SignIn(user, MintToken(store, user, reference), reference);
                    return Results.Redirect(NhsMailCallback + "?token=" + Uri.EscapeDataString(reference));
                }
            });
            app.MapGet("api/sessions/logout", (string userReference) =>
            {
                lock (store.Sync)
                {
                    return store.SignOut(userReference)
                        ? Results.Ok()
                        : BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_7", "Unknown user reference");
                }
            });
        }

        private static IResult SignIn(BackendStore store, JsonNode body)
        {
            lock (store.Sync)
            {
                var user = User(store, (string)body["username"], (string)body["password"]);
                if (user == null)
                {
                    return BackendStore.Error(StatusCodes.Status401Unauthorized, "ERROR_CODE_7", "The user name or password is wrong");
                }

                var reference = Guid.NewGuid().ToString();
                var token = MintToken(store, user, reference);
                store.SignIn(user, token, reference);
                return Results.Json(new { Token = token, Guid = reference, UserLevel = (string)user["userLevel"] });
            }
        }

        /// <summary>The user of that user name (in any case) and password, or null.</summary>
        private static JsonObject User(BackendStore store, string userName, string password)
            => (JsonObject)store.Items("users").FirstOrDefault(u => string.Equals((string)u["username"], userName, StringComparison.OrdinalIgnoreCase)
                && (string)u["password"] == password);

        private static IResult Refresh(BackendStore store, JsonNode body)
        {
            lock (store.Sync)
            {
                var reference = (string)body?["guid"];
                var user = store.UserByReference(reference);
                if (user == null)
                {
                    return Results.Json(new { Token = (string)null, Message = "UserAccountInvalid", guid = reference, valid = false }, statusCode: StatusCodes.Status401Unauthorized);
                }

                var token = MintToken(store, user, reference);
                store.SignIn(user, token, reference);
                return Results.Json(new { Token = token, Message = "", guid = reference, valid = true, userLevel = (string)user["userLevel"] });
            }
        }

        /// <summary>An unsigned JWT ("alg":"none") with the claims the toolbar reads.</summary>
        private static string MintToken(BackendStore store, JsonObject user, string reference)
        {
            var practice = store.Object("practice");
            var now = DateTimeOffset.UtcNow;
            var claims = new JsonObject
            {
                ["un"] = (string)user["username"],
                ["fn"] = (string)user["firstName"],
                ["ln"] = (string)user["lastName"],
                ["em"] = (string)user["email"],
                ["mi"] = (string)user["memberId"],
                ["user_ref"] = reference,
                ["EGU_1_BIN"] = (string)practice["odsCode"],
                ["EGU_1_DISPLAY"] = (string)practice["PracticeName"],
                ["HST_1_BIN"] = (string)practice["hostingId"],
                ["Claim.TenantId"] = (string)practice["id"],
                ["jti"] = Guid.NewGuid().ToString(),
                ["iat"] = now.ToUnixTimeSeconds(),
                ["nbf"] = now.ToUnixTimeSeconds(),
                ["exp"] = now.Add(TokenLifetime).ToUnixTimeSeconds(),
            };
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToJsonString()) + ".";
        }

        private static string Base64Url(string text)
            => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
