/*
 * Talks to the Illusion client's local HTTP API. Each call builds a new HttpClient for the
 * loopback address and configured port, sends one request and turns the status code into a return
 * value. The two reads parse the JSON body into IllusionPatientData. The save posts a ReadCodeData
 * as JSON. The port is read from the settings on every call, so a changed setting takes effect on
 * the next request.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TordeNia.Widget;
using Newtonsoft.Json;

namespace TordeNia.ClinicalSystems.Illusion
{
    /// <summary>
    /// The local API of the Illusion desktop client: JSON over HTTP on this machine (its loopback address), on the port the
    /// settings name.
    /// </summary>
    public class IllusionApiManager
    {
        /// <summary>
        /// These paths have no leading slash, so they are appended to the base address, which ends
        /// in one.
        /// </summary>
        private const string CurrentPatientPath = "api/patients/current";
        private const string PatientPath = "api/patients/";
        private const string ReadCodesPath = "api/readcodes";

        /// <summary>
        /// The only state kept; it supplies the port each time a client is built.
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;

        public IllusionApiManager(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>The id of the patient open in Illusion; empty when none is.</summary>
        public async Task<string> GetCurrentlyViewedPatient()
        {
            using (var client = CreateClient())
            {
                var response = await client.GetAsync(CurrentPatientPath).ConfigureAwait(false);
                // A 204 reply means no patient is open. It is handled before any body is read.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return string.Empty;
                }

                // Any other non-success status throws HttpRequestException to the caller rather
                // than returning empty.
                response.EnsureSuccessStatusCode();
                var patient = JsonConvert.DeserializeObject<IllusionPatientData>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                // A null body or a missing id also gives empty, so callers see one value for "no
                // patient".
                return patient?.ClinicalSystemPatientId ?? string.Empty;
            }
        }

        /// <summary>The patient's details; null when Illusion has no such patient.</summary>
        public async Task<IllusionPatientData> GetPatientDataAsync(string patientId)
        {
            using (var client = CreateClient())
            {
                // The id is escaped so characters such as '/' or '?' stay inside the last path
                // segment. A null id becomes empty and asks for "api/patients/" itself.
                var response = await client.GetAsync(PatientPath + Uri.EscapeDataString(patientId ?? string.Empty)).ConfigureAwait(false);
                // Only 404 maps to null. Other failure statuses throw at the next line.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<IllusionPatientData>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>Files a coded entry into the patient's record; whether Illusion took it.</summary>
        public async Task<bool> SaveReadCodeDataAsync(ReadCodeData readCodeData)
        {
            using (var client = CreateClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(readCodeData), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(ReadCodesPath, content).ConfigureAwait(false);
                // Unlike the reads, a failure status does not throw here; it comes back as false,
                // and the reply body is not read.
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Each client lives for one call and is disposed by the caller's using block.
        /// </summary>
        private HttpClient CreateClient()
        {
            var client = new HttpClient { BaseAddress = new Uri($"http://{IPAddress.Loopback}:{_settingsProvider.IllusionSystemCommunicationPort}/") };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }

    /// <summary>A patient as Illusion describes one.</summary>
    public class IllusionPatientData
    {
        public string ClinicalSystemPatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string DOB { get; set; }
        public string NHSNumber { get; set; }
        public string HospitalNumber { get; set; }
        public string AllocatedGpId { get; set; }
        public string AllocatedGp { get; set; }
        public string Gender { get; set; }
        public string Address { get; set; }
    }

    /// <summary>A coded entry filed into a patient's record in Illusion.</summary>
    public class ReadCodeData
    {
        public string Term { get; set; }
        public string ClinicalSystemPatientId { get; set; }
        public string PatientNumber { get; set; }
        public bool IsCompleted { get; set; }
    }
}
