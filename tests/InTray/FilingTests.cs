/*
 * Drives ClinicalSystemBackgroundWriter end to end. Each test signs in and builds a BuddyState
 * holding the user and a SystmOne connection on a chosen port. It wires up in-tray and messaging
 * repositories and an event aggregator, then enqueues filing requests. The outcome arrives through
 * the first MessageFilingStatusChangedEvent, which completes a task the test awaits with a
 * timeout. A real SystmOne port lets a filing reach the patient record, while a port with nothing
 * listening forces either backend filing or NotFiled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.Common.Enums;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.Messaging;
using Xunit;

namespace TordeNia.Tests.InTray
{
    /// <summary>
    /// Filing a message into the patient record as the in-tray hands it on: ClinicalSystemBackgroundWriter keeps
    /// the filing in its queue and, on its timer, writes it to the clinical system (SystmOne's stand-in, where
    /// patient 9434765919 of conversation c-3001 is open) or has the backend file it, and tells the backend.
    /// </summary>
    [Collection(HostsCollection.Name)]
    public class FilingTests
    {
        /// <summary>
        /// NHS number of the patient of conversation c-3001, opened in SystmOne by the constructor
        /// before every test.
        /// </summary>
        private const string Patient = "9434765919";

        private readonly HostsFixture _hosts;
        /// <summary>
        /// xUnit builds the class once per test, so each test gets a new folder. It holds the
        /// SystmOne connection's files and is every folder FolderLocations reports.
        /// </summary>
        private readonly string _folder = HostsFixture.NewFolder();

        public FilingTests(HostsFixture hosts)
        {
            _hosts = hosts;
            _hosts.Hosts.SystmOne.Unit.OpenPatient(Patient);
        }

        /// <summary>
        /// Returns the writer, a repository for checking results, the practice id Enqueue needs,
        /// and a task completed by the first filing status change. The port decides whether
        /// SystmOne can be reached.
        /// </summary>
        private async Task<(ClinicalSystemBackgroundWriter Writer, InTrayRepository InTray, string PracticeId, Task<ConversationMessage> Filed)> CreateWriterAsync(int systmOnePort)
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var events = new EventAggregator();
            var state = new BuddyState(_hosts.Settings, events, new Widget.Common.TimeProvider(), _hosts.LoggerFactory);
            state.SetCurrentUser(user.Session.User);
            state.SetClinicalSystem(Clinical.SystmOneTests.Create(_hosts, _folder, systmOnePort));

            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that publishes the event. TrySetResult ignores every change after the first, so each
            // test sees only the first reported status.
            var filed = new TaskCompletionSource<ConversationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            events.Subscribe<MessageFilingStatusChangedEvent>(this, e => filed.TrySetResult(e.Message));

            var inTray = new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
            var messaging = new MessagingRepository(user, _hosts.EndPoints, null, _hosts.ClientFactory, _hosts.LoggerFactory);
            var writer = new ClinicalSystemBackgroundWriter(inTray, new FolderLocations(_folder), messaging, _hosts.LoggerFactory, state, events);
            return (writer, inTray, user.Session.User.PracticeId, filed.Task);
        }

        [Fact]
        public async Task AQueuedFilingReachesThePatientRecordAndTheBackendIsTold()
        {
            var (writer, inTray, practiceId, filed) = await CreateWriterAsync(_hosts.Hosts.SystmOne.Port);
            var request = new ClinicalSystemUpdateRequest(Patient, PatientContactChannel.SMS, "Thanks, I will book in.", "m-3001-2",
                null, false, true, false, null);

            // Right after Enqueue the item is still queued, and CanExit is expected to report
            // false.
            writer.Enqueue("m-3001-2", null, false, PatientContactChannel.SMS, request, practiceId);
            Assert.False(writer.CanExit);

            var message = await filed.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(("m-3001-2", MessageFilingStatus.Filed), (message.Id, message.FilingStatus));
            var entry = _hosts.Hosts.SystmOne.Unit.Events(Patient).Last();
            // The message text is expected in the ClinicalCode element of the newest event
            // SystmOne holds for the patient.
            Assert.Equal("Thanks, I will book in.", entry.Element("ClinicalCode").Value);
            var conversation = await inTray.GetConversationDetailAsync("c-3001");
            Assert.Equal(MessageFilingStatus.Filed, conversation.Messages.Single(m => m.Id == "m-3001-2").FilingStatus);
            // The status event alone does not show the item has left the queue, so the queue is
            // polled before CanExit is checked.
            await WaitUntilAsync(() => writer.QueueCount == 0);
            Assert.True(writer.CanExit);
        }

        [Fact]
        public async Task ASentMessageWrittenToTheRecordIsMarkedReadCoded()
        {
            // as the messaging window enqueues a message sent with no file attached
            var (writer, _, practiceId, filed) = await CreateWriterAsync(_hosts.Hosts.SystmOne.Port);
            var attachments = new List<AttachmentUploadRecord>();
            var request = new ClinicalSystemUpdateRequest(Patient, PatientContactChannel.SMS, "Your blood test results are normal.", "m-3001-1",
                attachments, true, false, false, null);

            writer.Enqueue("m-3001-1", attachments, false, PatientContactChannel.SMS, request, practiceId);

            Assert.Equal("m-3001-1", (await filed.WaitAsync(TimeSpan.FromSeconds(30))).Id);
            Assert.Equal("Your blood test results are normal.", _hosts.Hosts.SystmOne.Unit.Events(Patient).Last().Element("ClinicalCode").Value);
            // readCoded is read from the backend's stored conversations, not through the
            // repository. Single requires m-3001-1 to occur exactly once across all of them.
            Assert.True((bool)_hosts.Backend.Items("conversations").SelectMany(c => c["messages"].AsArray()).Single(m => (string)m["id"] == "m-3001-1")["readCoded"]);
        }

        [Fact]
        public async Task WhenTheClinicalSystemCannotBeReachedTheBackendFilesTheMessage()
        {
            // FreePort gives a port nothing listens on, so the SystmOne connection fails and the
            // backend must file the message.
            var (writer, inTray, practiceId, filed) = await CreateWriterAsync(HostsFixture.FreePort());
            var entries = _hosts.Hosts.SystmOne.Unit.Events(Patient).Count();
            var request = new ClinicalSystemUpdateRequest(Patient, PatientContactChannel.SMS, "Please book a blood test.", "m-3002-1",
                null, true, false, false, null);

            writer.Enqueue("m-3002-1", null, false, PatientContactChannel.SMS, request, practiceId);

            var message = await filed.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(("m-3002-1", MessageFilingStatus.Filed), (message.Id, message.FilingStatus));
            // An unchanged event count shows that nothing reached the patient record in SystmOne.
            Assert.Equal(entries, _hosts.Hosts.SystmOne.Unit.Events(Patient).Count());
            var conversation = await inTray.GetConversationDetailAsync("c-3002");
            Assert.Equal(MessageFilingStatus.Filed, conversation.Messages.Single(m => m.Id == "m-3002-1").FilingStatus);
        }

        [Fact]
        public async Task AFilingNeitherTheClinicalSystemNorTheBackendTakesEndsAsNotFiled()
        {
            // the backend files only messages sent to patients, not a patient's reply
            var (writer, _, practiceId, filed) = await CreateWriterAsync(HostsFixture.FreePort());
            // 9434765870 is not the patient opened in SystmOne, and SystmOne is unreachable here.
            // The first status reported must therefore be NotFiled; the longer 45-second wait
            // leaves room for both attempts.
            var request = new ClinicalSystemUpdateRequest("9434765870", PatientContactChannel.SMS, "Can my wife collect it for me?", "m-3006-2",
                null, false, true, false, null);

            writer.Enqueue("m-3006-2", null, false, PatientContactChannel.SMS, request, practiceId);

            var message = await filed.WaitAsync(TimeSpan.FromSeconds(45));
            Assert.Equal(("m-3006-2", MessageFilingStatus.NotFiled), (message.Id, message.FilingStatus));
        }

        [Fact]
        public async Task AFilingWhoseAttachmentsTheBackendWillNotKeepDoesNotHoldUpTheFilingsQueuedAfterIt()
        {
            // the backend keeps the attachments of messages sent to patients only, not those of a patient's reply
            var (writer, _, practiceId, filed) = await CreateWriterAsync(_hosts.Hosts.SystmOne.Port);
            var attachments = new List<AttachmentUploadRecord> { new AttachmentUploadRecord("bp-readings.txt", System.IO.Path.Combine(_folder, "bp-readings.txt")) };
            // The first filing's attachment names a file never written to the folder. The test
            // passes only if the first status event is for m-3004-2, so this filing must neither
            // report first nor block the one queued after it.
            writer.Enqueue("m-3002-2", attachments, false, PatientContactChannel.SMS, new ClinicalSystemUpdateRequest("9434765870", PatientContactChannel.SMS,
                "I will call the surgery this afternoon.", "m-3002-2", attachments, false, true, false, null), practiceId);
            writer.Enqueue("m-3004-2", null, false, PatientContactChannel.SMS, new ClinicalSystemUpdateRequest(Patient, PatientContactChannel.SMS,
                "Booked for Friday, thanks.", "m-3004-2", null, false, true, false, null), practiceId);

            var message = await filed.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(("m-3004-2", MessageFilingStatus.Filed), (message.Id, message.FilingStatus));
        }

        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            // Gives up after at most 100 checks 100 ms apart, about ten seconds, without failing;
            // the caller's next assertion reports a condition that never came true.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }
    }
}
