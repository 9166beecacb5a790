// Stands in for the Illusion desktop client's local API: JSON over HTTP on 127.0.0.1, answered from the practice in
// IllusionPractice.json; the coded entries filed are added to the patient's record.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Hosts.Illusion
{
    public sealed class IllusionHost : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly JsonObject _practice;

        private IllusionHost(WebApplication app, JsonObject practice, int port)
        {
            _app = app;
            _practice = practice;
            Port = port;
        }

        public int Port { get; }

        public static async Task<IllusionHost> StartAsync(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            using var seed = new StreamReader(typeof(IllusionHost).Assembly.GetManifestResourceStream("Hosts.Illusion.IllusionPractice.json"));
            var practice = (JsonObject)JsonNode.Parse(seed.ReadToEnd(), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });

            app.MapGet("api/patients/current", () =>
            {
                lock (practice)
                {
                    var patient = Patient(practice, (string)practice["currentPatient"]);
                    return patient == null ? Results.NoContent() : Results.Text(Describe(patient).ToJsonString(), "application/json");
                }
            });
            app.MapGet("api/patients/{id}", (string id) =>
            {
                lock (practice)
                {
                    var patient = Patient(practice, id);
                    return patient == null ? Results.NotFound() : Results.Text(Describe(patient).ToJsonString(), "application/json");
                }
            });
            app.MapPost("api/readcodes", async (HttpRequest request) =>
            {
                var readCode = (JsonObject)JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                lock (practice)
                {
                    var patient = Patient(practice, (string)readCode["ClinicalSystemPatientId"]);
                    if (patient == null || string.IsNullOrEmpty((string)readCode["Term"]))
                    {
                        return Results.BadRequest();
                    }

                    ((JsonArray)patient["readCodes"]).Add(readCode);
                    return Results.Ok();
                }
            });

            await app.StartAsync();
            var address = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
            return new IllusionHost(app, practice, address.Port);
        }

        /// <summary>Opens that patient's record in Illusion, as the user would; null closes it.</summary>
        public void OpenPatient(string patientId)
        {
            lock (_practice)
            {
                _practice["currentPatient"] = patientId;
            }
        }

        /// <summary>The coded entries filed into the patient's record: term, patient number and whether completed.</summary>
        public JsonObject[] ReadCodes(string patientId)
        {
            lock (_practice)
            {
                return ((JsonArray)Patient(_practice, patientId)?["readCodes"])?.Select(r => (JsonObject)r.DeepClone()).ToArray() ?? new JsonObject[0];
            }
        }

        private static JsonObject Patient(JsonObject practice, string id) =>
            ((JsonArray)practice["patients"]).OfType<JsonObject>().FirstOrDefault(p => (string)p["ClinicalSystemPatientId"] == id);

        private static JsonObject Describe(JsonObject patient)
        {
            var described = (JsonObject)patient.DeepClone();
            described.Remove("readCodes");
            return described;
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
