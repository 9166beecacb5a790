// Stands in for the talnoVik patient service: search, patient details and contact channels, adding a patient, SMS consent.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Hosts.Backend
{
    public static class PatientRoutes
    {
        public static void Map(WebApplication app, BackendStore store)
        {
            // the search text comes in the body {searchText}, or as the last path segment
            app.MapMethods("api/patients/{text}", new[] { "GET", "POST" }, async (HttpRequest request, string text) =>
            {
                var body = HttpMethods.IsPost(request.Method) ? await BackendStore.ReadJsonAsync(request) : null;
                var searchText = ((string)body?["searchText"] ?? text).Trim();
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var found = store.Items("patients")
                        .Where(p => FullName(p).Contains(searchText, StringComparison.OrdinalIgnoreCase) || (string)p["nhsNumber"] == searchText.Replace(" ", ""))
                        .Select(p => new { name = FullName(p), clientId = ((int)p["id"]).ToString(), nhsNumber = (string)p["nhsNumber"] })
                        .ToList();
                    return Results.Json(found);
                });
            });

            app.MapGet("Patient/GetCombinedPatientInfo/{patientNumber}", (HttpRequest request, string patientNumber) =>
                WithPatient(store, request, patientNumber, p => new JsonObject
                {
                    ["patient"] = Patient(p),
                    ["patient-info"] = new JsonObject { ["id"] = (int)p["id"], ["excludeSending"] = (bool)p["excludeSending"], ["hasMyGp"] = (bool)p["hasMyGp"] },
                    ["allowed-communication-channels"] = Channels(p),
                    ["last-message-status"] = p["lastMessageStatus"]?.DeepClone() ?? new JsonObject(),
                }));
            app.MapGet("Patient/GetPatientInfo/{patientNumber}", (HttpRequest request, string patientNumber) =>
                WithPatient(store, request, patientNumber, Patient));
            app.MapGet("Patient/GetCommunicationDetails/{patientNumber}", (HttpRequest request, string patientNumber) =>
                WithPatient(store, request, patientNumber, Channels));

            app.MapPost("Patient/AddPatient", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var id = store.NewId();
                    store.Items("patients").Add(new JsonObject
                    {
                        ["id"] = id,
                        ["clinicalSystemId"] = (string)body?["clinicalSystemId"],
                        ["nhsNumber"] = (string)body?["nhsNumber"],
                        ["title"] = (string)body?["title"],
                        ["firstName"] = (string)body?["firstName"],
                        ["surname"] = (string)body?["surname"],
                        ["dateOfBirth"] = (string)body?["dateOfBirth"],
                        ["gender"] = (string)body?["gender"],
                        ["mobileNumber"] = (string)body?["mobileNumber"],
                        ["email"] = (string)body?["emailAddress"],
                        ["nhsAppEnrolled"] = false,
                        ["excludeSending"] = false,
                        ["hasMyGp"] = false,
                    });
                    return Results.Json(new { Output = id.ToString() });
                });
            });

            // SMS consent: the path keeps its "{0}", the patient is named in the body
            app.MapPost("api/conversations/{id}/exclude", async (HttpRequest request) =>
            {
                var body = await BackendStore.ReadJsonAsync(request);
                return InTrayRoutes.AsSignedInUser(store, request, user =>
                {
                    var patient = store.Items("patients").FirstOrDefault(p => (int)p["id"] == (int?)body?["patientId"]);
                    if (patient == null)
                    {
                        return BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_3", "Patient not found");
                    }

                    patient["excludeSending"] = (bool)body["excludeSending"];
                    return Results.Ok();
                });
            });
        }

        /// <summary>The patient whose NHS number, clinical system id or id is <paramref name="patientNumber"/>.</summary>
        public static JsonNode Find(BackendStore store, string patientNumber)
            => store.Items("patients").FirstOrDefault(p => (string)p["nhsNumber"] == patientNumber
                || (string)p["clinicalSystemId"] == patientNumber || ((int)p["id"]).ToString() == patientNumber);

        private static IResult WithPatient(BackendStore store, HttpRequest request, string patientNumber, Func<JsonNode, JsonNode> shape)
            => InTrayRoutes.AsSignedInUser(store, request, user =>
            {
                var patient = Find(store, patientNumber);
                return patient == null
                    ? BackendStore.Error(StatusCodes.Status404NotFound, "ERROR_CODE_3", "NHS number unknown")
                    : InTrayRoutes.Json(shape(patient));
            });

        private static string FullName(JsonNode p) => $"{(string)p["title"]} {(string)p["firstName"]} {(string)p["surname"]}".Trim();

        /// <summary>The patient as the service sends it (FHIR-like names, identifiers and telecoms).</summary>
        private static JsonNode Patient(JsonNode p) => new JsonObject
        {
            ["id"] = (int)p["id"],
            ["birthDate"] = (string)p["dateOfBirth"],
            ["gender"] = (string)p["gender"],
            ["identifier"] = new JsonArray(
                new JsonObject { ["system"] = "https://fhir.nhs.uk/Id/nhs-number", ["value"] = (string)p["nhsNumber"] },
                new JsonObject { ["system"] = "clinical-system-id", ["value"] = (string)p["clinicalSystemId"] }),
            ["name"] = new JsonArray(new JsonObject
            {
                ["text"] = FullName(p),
                ["family"] = (string)p["surname"],
                ["title"] = (string)p["title"],
                ["given"] = new JsonArray((string)p["firstName"]),
            }),
            ["telecom"] = new JsonArray(
                new JsonObject { ["system"] = "sms", ["value"] = (string)p["mobileNumber"] },
                new JsonObject { ["system"] = "email", ["value"] = (string)p["email"] }),
            ["excludeSending"] = (bool)p["excludeSending"],
            ["hasMyGp"] = (bool)p["hasMyGp"],
            ["mobileNumber"] = (string)p["mobileNumber"],
        };

        private static JsonNode Channels(JsonNode p) => new JsonObject
        {
            ["mobileNumber"] = (string)p["mobileNumber"],
            ["NhsAppEnrolled"] = (bool)p["nhsAppEnrolled"],
            ["NhsMail"] = (string)p["email"],
        };
    }
}
