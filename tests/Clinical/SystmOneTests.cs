/*
 * Tests the SystmOne class against the shared hosts, whose SystmOne unit has 9434765919 reopened
 * before each test. Create wires it up as the application does: a client, a session repository
 * over the test's folder, a supplier key, a practice code, a loopback address, a port and a coding
 * set. The tests read patient details and follow patient changes through BuddyState and its
 * events. They also file a message with an attachment and check the pending filing entry kept in
 * the session repository. The last test checks the result codes for an unknown key, a port nobody
 * listens on and a missing patient.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using TordeNia.Widget.TargetSystems.SystmOne;
using TordeNia.Widget.TargetSystems.SystmOne.Session;
using TordeNia.Widget.ClinicalSystems.Events;
using Xunit;

namespace TordeNia.Tests.Clinical
{
    /// <summary>
    /// SystmOne through its client integration service (stubs/Hosts/SystmOne answers from its SystmOne.xml):
    /// patient 9434765919 is open.
    /// </summary>
    [Collection(HostsCollection.Name)]
    public class SystmOneTests
    {
        public const string ApiKey = "TPPAPIKEY0000001";
        private const string OpenPatient = "9434765919";
        private const string OtherPatient = "9434765870";

        private readonly HostsFixture _hosts;
        /// <summary>
        /// Holds the session repository's files for this test instance; Sessions reads the same
        /// folder to see what SystmOne stored.
        /// </summary>
        private readonly string _folder = HostsFixture.NewFolder();

        public SystmOneTests(HostsFixture hosts)
        {
            _hosts = hosts;
            // Reopening the default patient undoes changes earlier tests made on the shared unit.
            _hosts.Hosts.SystmOne.Unit.OpenPatient(OpenPatient);
        }

        private SystmOne CreateSystmOne(string apiKey = ApiKey) => Create(_hosts, _folder, _hosts.Hosts.SystmOne.Port, apiKey);

        // as DependencyHelper.ConfigureTpp registers it and ApplicationManager.CreateTargetSystem sets it up
        internal static SystmOne Create(HostsFixture hosts, string folder, int port, string apiKey = ApiKey)
        {
            var client = new SystmOneClient(new Widget.Common.TimeProvider(), hosts.LoggerFactory);
            var systmOne = new SystmOne(hosts.LoggerFactory, client, new SystmOneSessionRepository(new FolderLocations(folder)));
            systmOne.AddSupplierKey(apiKey);
            systmOne.AddPracticeCode("P81001");
            systmOne.AddIpAddress("127.0.0.1");
            systmOne.AddPort(port);
            systmOne.CodingDetails = new Coding("XaIrN", "XaIrO", "SMS from patient", "SMS to patient", "XaPzS", "Email to patient",
                "XaQ7y", "Email to clinician", ReadCodeVersion.ReadCodeV3_SystemOne);
            return systmOne;
        }

        /// <summary>
        /// Each access builds a new repository on the same folder, so it reads what SystmOne's own
        /// repository wrote there rather than sharing its instance.
        /// </summary>
        private SystmOneSessionRepository Sessions => new SystmOneSessionRepository(new FolderLocations(_folder));

        [Fact]
        public void ReadsTheOpenPatientsDetailsFromTheRecord()
        {
            var systmOne = CreateSystmOne();

            Assert.True(systmOne.GetSystemState().IsAvailable);
            // After connecting, SiteNumber equals the practice code passed to AddPracticeCode.
            Assert.Equal("P81001", systmOne.SiteNumber);
            Assert.Equal(CALL_RESULT.SUCCESS, systmOne.GetTargetSystemPatientID(out var patientId));
            var details = systmOne.GetTargetSystemPatientDetails(patientId);

            Assert.Equal(CALL_RESULT.SUCCESS, details.callresult);
            Assert.Equal(OpenPatient, details.patient.NhsNumber);
            // For SystmOne the clinical system id is the NHS number itself.
            Assert.Equal(OpenPatient, details.patient.ClinicalSystemId);
            Assert.Equal("Mrs Jane Example", details.patient.FullName);
            Assert.Equal("1975-04-12", details.patient.DateOfBirth);
            Assert.Equal("07700900123", details.patient.MobileNumber);
            Assert.Equal("12 Mill Lane, Riverside, RV1 2AB", details.patient.Address);
        }

        [Fact]
        public void TheToolbarStateFollowsThePatientOpenInSystmOne()
        {
            // BuddyState publishes CurrentPatientChangedEvent through this aggregator, so the
            // subscription counts publications alongside SystmOne's own PatientChanged events.
            var events = new EventAggregator();
            var state = new BuddyState(_hosts.Settings, events, new Widget.Common.TimeProvider(), _hosts.LoggerFactory);
            var systmOne = CreateSystmOne();
            var changes = 0;
            var published = 0;
            systmOne.PatientChanged += (sender, patient) => changes++;
            events.Subscribe<CurrentPatientChangedEvent>(this, _ => published++);
            state.SetClinicalSystem(systmOne);

            // The first refresh moves from no patient to the open one, which counts as the first
            // change.
            state.RefreshClinicalSystemState(false, CancellationToken.None);
            Assert.Equal(CALL_RESULT.SUCCESS, state.ClinicalSystemState);
            Assert.Equal("Mrs Jane Example", state.CurrentPatient.FullName);
            Assert.Equal(OpenPatient, state.CurrentPatient.ClinicalSystemPatientId);

            _hosts.Hosts.SystmOne.Unit.OpenPatient(OtherPatient);
            state.RefreshClinicalSystemState(false, CancellationToken.None);
            Assert.Equal("Mr John Sample", state.CurrentPatient.FullName);

            // This refresh finds the same patient still open and counts nothing. The three changes
            // are therefore none to first patient, first to second, and second to none, and each
            // counter ends at 3.
            state.RefreshClinicalSystemState(false, CancellationToken.None);
            _hosts.Hosts.SystmOne.Unit.OpenPatient(null);
            state.RefreshClinicalSystemState(false, CancellationToken.None);
            Assert.Null(state.CurrentPatient);
            // Having no patient open is a normal state, not a refresh error.
            Assert.False(state.HasPatientRefreshError);
            Assert.Equal(3, changes);
            Assert.Equal(3, published);
        }

        [Fact]
        public async Task FilesAMessageWithItsReadCodeAndKeepsItPendingUntilConfirmed()
        {
            var systmOne = CreateSystmOne();
            systmOne.GetSystemState();
            systmOne.AssertCanAddClinicalRecord();
            var letter = Path.Combine(_folder, "Results.pdf");
            File.WriteAllBytes(letter, new byte[] { 37, 80, 68, 70, 9 });
            // The message is for OtherPatient while OpenPatient is open on the unit, and filing
            // still succeeds, into OtherPatient's events.
            var request = new ClinicalSystemUpdateRequest(OtherPatient, PatientContactChannel.SMS, "Your blood test results are normal", "m-1",
                new[] { new AttachmentUploadRecord("Results.pdf", letter) }, true, false, false, null);

            Assert.True(await systmOne.TryAddToClinicalRecordAsync(request));

            var filed = _hosts.Hosts.SystmOne.Unit.Events(OtherPatient).Last();
            Assert.Equal("emVoS7T1", (string)filed.Attribute("Software"));
            Assert.Equal("XaIrO", (string)filed.Element("ClinicalCode").Attribute("Code"));
            // ReadCodeV3_SystemOne in the coding set gives the filed code the CTV3 scheme.
            Assert.Equal("CTV3", (string)filed.Element("ClinicalCode").Attribute("Scheme"));
            Assert.Equal("Your blood test results are normal", filed.Element("ClinicalCode").Value);
            // Filing leaves one pending operation, to be confirmed later, that links the message
            // id, the NHS number and the event id the unit assigned, with the attachments flag
            // set.
            var pending = Assert.Single(await Sessions.GetPendingFilingOperationsAsync());
            Assert.Equal(("m-1", OtherPatient, (string)filed.Attribute("EventUID"), true),
                (pending.MessageId, pending.NhsNumber, pending.SystmOneEventId, pending.IncludeAttachments));

            var attachments = systmOne.GetPatientAttachments(OtherPatient);
            Assert.Equal("Results.pdf", Assert.Single(attachments.Attachments).FileName);
            // The attachment is fetched into _folder and must match the original bytes.
            var document = systmOne.GetPatientAttachment(OtherPatient, attachments.Attachments[0].DocumentUID, _folder);
            Assert.Equal(File.ReadAllBytes(letter), File.ReadAllBytes(document.Response.DocumentFile));
        }

        [Fact]
        public async Task RefusesWhatCannotBeDoneAsItsCallersExpect()
        {
            // a key SystmOne does not know
            var unknownKey = CreateSystmOne("NOTAKEY");
            // An unknown supplier key fails GetTargetSystem, and the instance then refuses to add
            // clinical records.
            Assert.Equal(CALL_RESULT.UNABLE_TO_CONNECT_SYSTMONE, unknownKey.GetTargetSystem());
            Assert.Throws<InvalidOperationException>(() => unknownKey.AssertCanAddClinicalRecord());

            // nothing listening
            var systmOne = CreateSystmOne();
            // Calling AddPort again with a free port leaves nothing listening, so the state is
            // unavailable and lookups return UNABLE_TO_CONNECT_SYSTMONE.
            systmOne.AddPort(HostsFixture.FreePort());
            Assert.False(systmOne.GetSystemState().IsAvailable);
            Assert.Equal(CALL_RESULT.UNABLE_TO_CONNECT_SYSTMONE, systmOne.GetTargetSystemPatientID(out _));

            // no patient open, or no such patient
            systmOne = CreateSystmOne();
            _hosts.Hosts.SystmOne.Unit.OpenPatient(null);
            // With no patient open, the open-id lookup returns NO_PATIENT_SELECTED, while a
            // details lookup for a number the unit lacks returns PATIENT_NOT_FOUND.
            Assert.Equal(CALL_RESULT.NO_PATIENT_SELECTED, systmOne.GetTargetSystemPatientID(out _));
            Assert.Equal(CALL_RESULT.PATIENT_NOT_FOUND, systmOne.GetTargetSystemPatientDetails("1111111111").callresult);
            var request = new ClinicalSystemUpdateRequest("1111111111", PatientContactChannel.SMS, "text", "m-2", null, true, false, false, null);
            Assert.False(await systmOne.TryAddToClinicalRecordAsync(request));
            // The folder is new for this test, so an empty list shows that the refused message
            // left no pending filing entry.
            Assert.Empty(await Sessions.GetPendingFilingOperationsAsync());
        }
    }
}
