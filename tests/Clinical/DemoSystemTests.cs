/*
 * Runs DemoClinicalSystem against a DemoHost that IAsyncLifetime starts on the fixed Demo port
 * before each test and disposes after it. One test walks the normal path: connect, read the open
 * patient's id and details, save a text file into the record, then list the patient's attachments
 * and read the new one back from disk. The other closes the patient and then the host, checking
 * the result code returned in each case, and restarts the host so DisposeAsync still has one to
 * stop. The collection definition keeps these tests from running alongside any others.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Hosts;
using Hosts.Demo;
using TordeNia.Common;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.TargetSystems.Demo;
using Xunit;

namespace TordeNia.Tests.Clinical
{
    /// <summary>
    /// The talnoVik Demo system (stubs/Hosts/Demo answers from its DemoPractice.xml): patient 9434765919 is open. Its client
    /// names the port, so these tests run the Demo host on it, one at a time and beside no other tests.
    /// </summary>
    [Collection(DemoSystemCollection.Name)]
    public class DemoSystemTests : IAsyncLifetime
    {
        private const string OpenPatient = "9434765919";

        private readonly IBuddyLoggerFactory _loggerFactory = new BuddyNLoggerFactory();
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test writes its message file
        /// into its own folder.
        /// </summary>
        private readonly string _folder = HostsFixture.NewFolder();
        private DemoHost _demo;

        public Task InitializeAsync()
        {
            _demo = DemoHost.Start(StandIns.DemoPort);
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await _demo.DisposeAsync();
        }

        [Fact]
        public void ReadsTheOpenPatientsDetailsAndFilesADocumentIntoTheRecord()
        {
            var demo = new DemoClinicalSystem(_loggerFactory);
            Assert.Equal(CALL_RESULT.SUCCESS, demo.GetTargetSystem());

            Assert.Equal(CALL_RESULT.SUCCESS, demo.GetTargetSystemPatientID(out var patientId));
            var details = demo.GetTargetSystemPatientDetails(patientId);
            Assert.Equal(CALL_RESULT.SUCCESS, details.callresult);
            Assert.Equal(OpenPatient, details.patient.NhsNumber);
            Assert.Equal("Mr John Smith", details.patient.FullName);
            Assert.Equal("07700900123", details.patient.MobileNumber);
            Assert.False(details.patient.ExcludeSending);

            var message = Path.Combine(_folder, "Message to patient.txt");
            File.WriteAllText(message, "Your blood test results are normal");
            Assert.Equal(CALL_RESULT.SUCCESS, demo.SaveAttachmentToClinicalSystem(message, details.patient).callresult);

            var attachments = demo.GetPatientAttachments(patientId);
            // The pre-existing document is listed first and the saved file second, which is why
            // index 1 is read back below.
            Assert.Equal(new[] { "Discharge letter.pdf", "Message to patient.txt" }, attachments.Attachments.Select(a => a.FileName));
            Assert.Equal("Your blood test results are normal",
                File.ReadAllText(demo.GetPatientAttachment(patientId, attachments.Attachments[1].DocumentUID, _folder).Response.DocumentFile));
        }

        [Fact]
        public void AnswersWhenNoPatientIsOpenOrTheSystemIsNotThere()
        {
            var demo = new DemoClinicalSystem(_loggerFactory);
            demo.GetTargetSystem();
            // Passing null leaves the host with no open patient while the client created above
            // stays connected.
            _demo.Practice.OpenPatient(null);

            // With nothing open, a details lookup for the known number gets DEMO_NO_PATIENT_LOADED
            // and the attachment list gets NO_PATIENT_ATTACHEMENTS.
            Assert.Equal(CALL_RESULT.DEMO_NO_PATIENT_LOADED, demo.GetTargetSystemPatientDetails(OpenPatient).callresult);
            Assert.Equal(CALL_RESULT.NO_PATIENT_ATTACHEMENTS, demo.GetPatientAttachments(OpenPatient).callresult);

            // Stopping the host makes a fresh client's connection attempt return
            // DEMO_FAILED_TO_CONNECT; restarting it afterwards gives DisposeAsync a running host
            // to stop, as for the other test.
            _demo.DisposeAsync().AsTask().Wait();
            Assert.Equal(CALL_RESULT.DEMO_FAILED_TO_CONNECT, new DemoClinicalSystem(_loggerFactory).GetTargetSystem());
            _demo = DemoHost.Start(StandIns.DemoPort);
        }
    }

    /// <summary>
    /// DisableParallelization makes xUnit run this collection on its own, which the single fixed
    /// port requires.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class DemoSystemCollection
    {
        public const string Name = "Demo system";
    }
}
