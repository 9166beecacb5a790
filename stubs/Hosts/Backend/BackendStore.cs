// What the talnoVik backend stand-in holds in memory: its seed data (Seed/*.json, one collection a file),
// all it has been sent since, and who is signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public sealed class BackendStore
    {
        private readonly Dictionary<string, JsonNode> _collections = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JsonObject> _userByToken = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> _userByReference = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, Queue<int>> _faults = new Dictionary<string, Queue<int>>(StringComparer.OrdinalIgnoreCase);
        private int _nextId = 1000;

        /// <summary>Every handler takes this lock while it reads or changes the store.</summary>
        public object Sync { get; } = new object();

        public static BackendStore FromSeed()
        {
            var store = new BackendStore();
            var assembly = typeof(BackendStore).Assembly;
            const string prefix = "Hosts.Backend.Seed.";
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.StartsWith(prefix) && n.EndsWith(".json")))
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(resource));
                var name = resource.Substring(prefix.Length, resource.Length - prefix.Length - ".json".Length);
                store._collections[name] = JsonNode.Parse(reader.ReadToEnd());
            }

            return store;
        }

        /// <summary>The seed object of that name (e.g. "practice").</summary>
        public JsonObject Object(string name) => (JsonObject)_collections[name];

        /// <summary>The list of that name (e.g. "patients"); an empty one if nothing was seeded under it.</summary>
        public JsonArray Items(string name)
        {
            if (!_collections.TryGetValue(name, out var node))
            {
                node = new JsonArray();
                _collections[name] = node;
            }

            return (JsonArray)node;
        }

        public int NewId() => ++_nextId;

        public void SignIn(JsonObject user, string token, string userReference)
        {
            _userByToken[token] = user;
            if (userReference != null)
            {
                _userByReference[userReference] = user;
            }
        }

        public JsonObject UserByReference(string userReference)
            => userReference != null && _userByReference.TryGetValue(userReference, out var user) ? user : null;

        public bool SignOut(string userReference)
        {
            var user = UserByReference(userReference);
            if (user == null)
            {
                return false;
            }

            _userByReference.Remove(userReference);
            foreach (var token in _userByToken.Where(t => t.Value == user).Select(t => t.Key).ToList())
            {
                _userByToken.Remove(token);
            }

            return true;
        }

        /// <summary>The user whose token the request carries ("Authorization: [Bearer ]token" or "token: token"), or null.</summary>
        public JsonObject SignedInUser(HttpRequest request)
        {
            string token = request.Headers["token"];
            if (string.IsNullOrEmpty(token))
            {
                token = request.Headers.Authorization.ToString();
            }

            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = token.Substring("Bearer ".Length);
            }

            return _userByToken.TryGetValue(token.Trim(), out var user) ? user : null;
        }

        /// <summary>Makes the next request to <paramref name="path"/> (e.g. "/Practice/PracticeInfo") fail with that status.</summary>
        public void FailNext(string path, int status)
        {
            lock (Sync)
            {
                if (!_faults.TryGetValue(path, out var queue))
                {
                    _faults[path] = queue = new Queue<int>();
                }

                queue.Enqueue(status);
            }
        }

        internal int? TakeFault(string path)
        {
            lock (Sync)
            {
                return path != null && _faults.TryGetValue(path, out var queue) && queue.Count > 0 ? queue.Dequeue() : (int?)null;
            }
        }

        /// <summary>The backend's error body: {"errors":[{"code":…,"message":…}]}.</summary>
        public static object Errors(string code, string message) => new { errors = new[] { new { code, message } } };

        public static IResult Error(int status, string code, string message) => Results.Json(Errors(code, message), statusCode: status);

        public static IResult NotSignedIn() => Error(StatusCodes.Status401Unauthorized, "ERROR_CODE_7", "Not signed in");

        /// <summary>The request's JSON body, or null if it has none.</summary>
        public static async Task<JsonNode> ReadJsonAsync(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
