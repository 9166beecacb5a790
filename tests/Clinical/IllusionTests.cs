/*
 * Exercises IllusionClinicalSystem against the shared hosts. Before each test the constructor
 * points the Illusion port app setting at the running host and opens patient P1001 there. Each
 * test signs in to the backend and builds the system with a BackendPatients adapter, so the
 * patient's backend data is looked up through the connect repository. The tests read details and
 * file a message, check that filing is refused when the open patient differs from the message's,
 * and check the NOT_IN_CONTEXT answers when no patient is open.
 */
using System.Linq;
using System.Threading.Tasks;
using TordeNia.ClinicalSystems.Illusion;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.Patient;
using TordeNia.Tests.Hosts;
using TordeNia.Widget;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;
using Xunit;

namespace TordeNia.Tests.Clinical
{
    /// <summary>
    /// Illusion through its desktop client's local API (stubs/Hosts/Illusion answers from its IllusionPractice.json):
    /// patient P1001 is open; the backend stand-in holds the same patient by NHS number.
    /// </summary>
    [Collection(HostsCollection.Name)]
    public class IllusionTests
    {
        private const string OpenPatient = "P1001";

        private readonly HostsFixture _hosts;

        public IllusionTests(HostsFixture hosts)
        {
            _hosts = hosts;
            // IllusionClinicalSystem takes no port argument, so the host's port reaches it through
            // this app setting, which is written before any test body runs.
            ConfigurationManagerWrapper.SetAppSetting("IllusionSystemCommunicationPort", _hosts.Hosts.Illusion.Port.ToString());
            // Reopening P1001 for every test undoes patient changes that earlier tests left on the
            // shared host.
            _hosts.Hosts.Illusion.OpenPatient(OpenPatient);
        }

        private async Task<IllusionClinicalSystem> CreateIllusionAsync()
        {
            // The signed-in user's token is used both by the repository and by the adapter's
            // lookups.
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var patients = new BackendPatients(new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory), user.LoggedInToken);
            return new IllusionClinicalSystem(_hosts.LoggerFactory, _hosts.Settings, patients);
        }

        [Fact]
        public async Task ReadsTheOpenPatientsDetailsAndFilesAMessageIntoTheRecord()
        {
            var illusion = await CreateIllusionAsync();

            Assert.Equal(CALL_RESULT.SUCCESS, illusion.GetTargetSystemPatientID(out var patientId));
            var details = illusion.GetTargetSystemPatientDetails(patientId);
            Assert.Equal(CALL_RESULT.SUCCESS, details.callresult);
            Assert.Equal(OpenPatient, details.patient.ClinicalSystemPatientId);
            Assert.Equal("Jane Example", details.patient.FullName);
            Assert.Equal("9434765919", details.patient.NhsNumber);
            Assert.Equal("1975-04-12", details.patient.DateOfBirth);
            Assert.Equal("07700900123", details.patient.MobileNumber);
            Assert.Equal("Dr Amy Carter", details.patient.AllocatedGpName);
            // CombinedPatientData is filled from the backend through BackendPatients, not from the
            // desktop client.
            Assert.NotNull(details.CombinedPatientData);
            illusion.Patient = details.patient;

            var request = new ClinicalSystemUpdateRequest(patientId, PatientContactChannel.SMS, "Your blood test results are normal", "m-1",
                null, true, false, false, null);
            Assert.True(await illusion.TryAddToClinicalRecordAsync(request));

            // The newest read code on the open patient carries the message as its term and the
            // host's own patient number for P1001.
            var filed = _hosts.Hosts.Illusion.ReadCodes(OpenPatient).Last();
            Assert.Equal("Your blood test results are normal", (string)filed["Term"]);
            Assert.Equal("H-55501", (string)filed["PatientNumber"]);
        }

        [Fact]
        public async Task FilesOnlyIntoTheRecordOfTheMessagesPatient()
        {
            var illusion = await CreateIllusionAsync();
            // Counting the open patient's codes first lets the end of the test show that nothing
            // was added to either patient.
            var filed = _hosts.Hosts.Illusion.ReadCodes(OpenPatient).Length;
            // With P1002 open on the host, the request below for P1001 no longer matches the open
            // patient and must be refused.
            _hosts.Hosts.Illusion.OpenPatient("P1002");

            var request = new ClinicalSystemUpdateRequest(OpenPatient, PatientContactChannel.SMS, "text", "m-3", null, true, false, false, null);
            Assert.False(await illusion.TryAddToClinicalRecordAsync(request));

            Assert.Empty(_hosts.Hosts.Illusion.ReadCodes("P1002"));
            Assert.Equal(filed, _hosts.Hosts.Illusion.ReadCodes(OpenPatient).Length);
        }

        [Fact]
        public async Task AnswersWhenNoPatientIsOpen()
        {
            var illusion = await CreateIllusionAsync();
            // Null closes the patient on the shared host; the next test's constructor reopens
            // P1001.
            _hosts.Hosts.Illusion.OpenPatient(null);

            Assert.Equal(CALL_RESULT.NOT_IN_CONTEXT, illusion.GetTargetSystemPatientID(out _));
            // With nothing open, even an id the host does not hold gets NOT_IN_CONTEXT rather than
            // a lookup failure.
            Assert.Equal(CALL_RESULT.NOT_IN_CONTEXT, illusion.GetTargetSystemPatientDetails("P9999").callresult);
            var request = new ClinicalSystemUpdateRequest("P1001", PatientContactChannel.SMS, "text", "m-2", null, true, false, false, null);
            Assert.False(await illusion.TryAddToClinicalRecordAsync(request));
        }

        // the patient details the App's ApplicationManager gives as IPatientService, from the backend
        private sealed class BackendPatients : IPatientService
        {
            private readonly ITordeNiaConnectRepository _connect;
            private readonly string _token;

            public BackendPatients(ITordeNiaConnectRepository connect, string token)
            {
                _connect = connect;
                _token = token;
            }

            /// <summary>
            /// Each details lookup is a single backend call for combined patient info, made with
            /// the signed-in token.
            /// </summary>
            public GetCombinedPatientDataResult syncGetPatientDetails(string patientId) => _connect.GetCombinedPatientInfo(_token, patientId);

            /// <summary>
            /// Adding a patient is not supported by this adapter and throws NotSupportedException
            /// if called.
            /// </summary>
            public AddPatientResult AddPatient(PatientUpdate patientUpdate) => throw new System.NotSupportedException();
        }
    }
}
