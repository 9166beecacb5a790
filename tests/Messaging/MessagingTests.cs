/*
 * Sends messages through the messaging repository against the shared backend and checks the
 * outcome both through the in-tray repository and by reading the backend's stored items directly.
 * Each test signs in as the same user and builds the repositories over it with SignInAsync.
 * SendAsync passes null or fixed values for the SendMessageAsync arguments these tests do not
 * vary. The tests cover channels, attachments and the ready-to-send step, scheduling, selfbook
 * offers, saving to the record, clinician email, server refusals, and the AI and care-summary
 * services.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TordeNia.DataAccess.Contacts;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.Messaging
{
    [Collection(HostsCollection.Name)]
    public class MessagingTests
    {
        private readonly HostsFixture _hosts;

        public MessagingTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>
        /// Bundles the signed-in user with the two repositories, so tests can deconstruct just the
        /// parts they use.
        /// </summary>
        private sealed record Repositories(SignedInUser User, MessagingRepository Messaging, InTrayRepository InTray);

        private async Task<Repositories> SignInAsync()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            // The messaging repository is given an attachment repository with its own CacheFolder.
            var attachments = new AttachmentRepository(_hosts.EndPoints, user, new CacheFolder(), _hosts.ClientFactory, _hosts.LoggerFactory);
            return new Repositories(user,
                new MessagingRepository(user, _hosts.EndPoints, attachments, _hosts.ClientFactory, _hosts.LoggerFactory),
                new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory));
        }

        private static Task<string> SendAsync(MessagingRepository messaging, string patientId, string text, string channel, params FileInfo[] attachments)
            => messaging.SendMessageAsync(patientId, text, null, true, attachments.Length == 0 ? null : attachments, null, null, null, null, null, false, channel);

        [Fact]
        public async Task AnSmsAndAnNhsAppMessageAreFoundInThePatientsConversation()
        {
            var (_, messaging, inTray) = await SignInAsync();

            var smsId = await SendAsync(messaging, "2001", "Your test results are back.", "SMS");
            var nhsAppId = await SendAsync(messaging, "2001", "Please see your results in the NHS App.", "NHSApp");
            // Looking up the conversation by the SMS's id must also find the NHSApp message, so
            // both sends land in the same conversation for the patient.
            var conversation = await inTray.GetConversationDetailByOutgoingIdAsync(smsId);

            var sms = conversation.Messages.Single(m => m.Id == smsId);
            var nhsApp = conversation.Messages.Single(m => m.Id == nhsAppId);
            Assert.Equal(("Your test results are back.", "sms", "07700900101", "sent"), (sms.MessageText, sms.SentViaChannel, sms.RecipientPhoneNumber, sms.DeliveryStatus));
            Assert.Equal(("Please see your results in the NHS App.", "nhsapp", MessageAuthorType.Clinician), (nhsApp.MessageText, nhsApp.SentViaChannel, nhsApp.AuthorType));
        }

        [Fact]
        public async Task AMessageWithTwoAttachmentsGoesOutWhenMarkedReady()
        {
            var (_, messaging, inTray) = await SignInAsync();
            var folder = HostsFixture.NewFolder();
            // Paths are joined by plain concatenation, so the folder string must already end with
            // a directory separator.
            File.WriteAllText(folder + "letter.txt", "Dear Mr Smith");
            File.WriteAllBytes(folder + "scan.png", new byte[] { 137, 80, 78, 71, 0, 1, 2 });

            var id = await SendAsync(messaging, "2002", "Your letter and scan are attached.", "SMS", new FileInfo(folder + "letter.txt"), new FileInfo(folder + "scan.png"));
            var beforeReady = (await inTray.GetConversationDetailByOutgoingIdAsync(id)).Messages.Single(m => m.Id == id);
            // Until this call the message stays pending; marking it ready is what moves it to
            // sent.
            await messaging.MarkAsReadyToSendAsync(id);
            var sent = (await inTray.GetConversationDetailByOutgoingIdAsync(id)).Messages.Single(m => m.Id == id);

            Assert.Equal("pending", beforeReady.DeliveryStatus);
            Assert.Equal("sent", sent.DeliveryStatus);
            // The sizes are the byte counts written: 13 for the 13-character text and 7 for the
            // seven-element byte array.
            Assert.Equal(new[] { ("letter.txt", 13L), ("scan.png", 7L) }, sent.Attachments.Select(a => (a.FileName, a.FileSizeInBytes)));
        }

        [Fact]
        public async Task AScheduledSmsGoesOutAtTheUkTimeChosen()
        {
            var (_, messaging, _) = await SignInAsync();
            // Using next year keeps the time in the future whenever the test runs. The DateTime
            // has no zone (Kind is Unspecified), so it reads as a local clock time.
            var summerMorning = new DateTime(DateTime.Now.Year + 1, 7, 1, 9, 30, 0);

            var id = await messaging.SendMessageAsync("2001", "Your flu clinic is tomorrow.", null, true, null, null, null, null, null, null, false, "SMS", summerMorning);

            var message = _hosts.Backend.Items("conversations").SelectMany(c => c["messages"].AsArray()).Single(m => (string)m["id"] == id);
            // The stored sentAt is in UTC, one hour earlier than the 09:30 chosen, matching UK
            // time in July being one hour ahead of UTC.
            Assert.Equal(($"{summerMorning.Year}-07-01T08:30:00.0000000Z", "scheduled"), ((string)message["sentAt"], (string)message["deliveryStatus"]));
        }

        [Fact]
        public async Task ASelfbookMessageOffersTheSlotTypeAndStaffMemberChosen()
        {
            var (user, messaging, inTray) = await SignInAsync();
            var selfbook = new SelfbookSlotTypeRepository(user, _hosts.EndPoints);

            // The slot type and its single staff member come from the selfbook repository, and
            // SFLU comes from its fixed list of appointment types.
            var slotType = (await selfbook.GetSelfbookSlotTypesAsync()).Result.Single(t => t.FriendlyName == "Flu vaccination clinic");
            var nurse = (await selfbook.GetSlotStaffAsync(slotType.Id.ToString())).Result.Single();
            var flu = selfbook.GetAppointmentTypes().Single(t => t.Value == "SFLU");
            var id = await messaging.SendSelfbookMessageAsync("2003", "Please book your flu vaccination:", null, false, slotType, flu, "NHSApp", new() { nurse.Id });
            var conversation = await inTray.GetConversationDetailByOutgoingIdAsync(id);

            Assert.Equal((42, 28, "Owusu"), (slotType.Id, slotType.SlotsAvailable, nurse.Surname));
            Assert.Equal((42, "SFLU", "Flu vaccination clinic"), (conversation.Selfbook.SlotTypeId, conversation.Selfbook.AppointmentType, conversation.Selfbook.SlotType));
            // The sent text is the given text, then a space, then a link under the backend's
            // selfbook path.
            Assert.StartsWith("Please book your flu vaccination: " + _hosts.Hosts.Backend.Url + "selfbook/", conversation.Messages.Single(m => m.Id == id).MessageText);
            // The stored selfbook staff list holds just the chosen staff member's id, as a number.
            Assert.Equal(new[] { 7201 }, _hosts.Backend.Items("conversations").SelectMany(c => c["messages"].AsArray())
                .Single(m => (string)m["id"] == id)["selfbook"]["staff"].AsArray().Select(s => (int)s));
        }

        [Fact]
        public async Task AMessageIsSavedToThePatientRecordAndMarkedReadCoded()
        {
            var (_, messaging, inTray) = await SignInAsync();
            var id = await SendAsync(messaging, "2003", "Your asthma review is booked.", "NHSApp");

            var saved = await messaging.SaveToClinicalSystemAsync(id);
            await messaging.MarkMessageAsReadCodedAsync(id);
            // An unknown id does not throw. Instead, the result carries NotFound and a
            // SendMessageException as its Error.
            var unknown = await messaging.SaveToClinicalSystemAsync("m-unknown");

            Assert.Equal((HttpStatusCode.OK, id), (saved.StatusCode, saved.Result.MessageId));
            Assert.True((await inTray.GetConversationDetailByOutgoingIdAsync(id)).Messages.Single(m => m.Id == id).IsAddedToPatientRecord);
            Assert.True((bool)_hosts.Backend.Items("conversations").SelectMany(c => c["messages"].AsArray()).Single(m => (string)m["id"] == id)["readCoded"]);
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.IsType<SendMessageException>(unknown.Error);
        }

        [Fact]
        public async Task AClinicianEmailGoesToAContactFoundByOdsCode()
        {
            var (user, messaging, _) = await SignInAsync();
            var contacts = new ContactRepository(_hosts.ClientFactory, user, _hosts.LoggerFactory, _hosts.EndPoints);
            var folder = HostsFixture.NewFolder();
            File.WriteAllText(folder + "ecg.txt", "Sinus rhythm");

            // The search by ODS code returns three contacts, and the test sends to the one whose
            // name ends in Cardiology.
            var found = await contacts.FindContacts("RXR01");
            var cardiology = found.Single(c => c.Name.EndsWith("Cardiology"));
            var list = await contacts.ListContactsAsync();
            var id = await messaging.SendClinicianToClinicianMessageAsync("2001", "ECG review", "Please review the attached ECG.",
                new[] { new FileInfo(folder + "ecg.txt") }, false, cardiology.Id, cardiology.EmailAddress, false);
            // The email is marked ready after sending; the stored record is then expected to have
            // status sent.
            await messaging.MarkClinicianMessageAsReadyToSendAsync(id);

            Assert.Equal(new[] { "Nadia Hussain", "Riverside General Hospital Cardiology", "Riverside General Hospital Radiology" }, found.Select(c => c.Name).OrderBy(n => n));
            // The full contact list must hold the same email address for that organisation id.
            Assert.Equal(cardiology.EmailAddress, list.Organisation.Single(o => o.Id == cardiology.Id).EmailAddress);
            var email = _hosts.Backend.Items("clinicianEmails").Single(e => (string)e["id"] == id);
            Assert.Equal(("cardiology.rgh@nhs.example", "ECG review", "sent"), ((string)email["recipient"], (string)email["subject"], (string)email["status"]));
            Assert.Equal("ecg.txt", (string)Assert.Single(email["attachments"].AsArray())["fileName"]);
        }

        [Fact]
        public async Task ARefusalOrAnErrorOfTheServerComesBackAsSendMessageException()
        {
            var (_, messaging, _) = await SignInAsync();

            var noEmail = await Assert.ThrowsAsync<SendMessageException>(() => SendAsync(messaging, "2002", "Your letter is ready.", "Email"));
            // FailNext makes the backend answer the next send with 503, so the second send fails
            // on the server side rather than on validation.
            _hosts.Backend.FailNext("/" + _hosts.EndPoints.SendMessage, 503);
            var unavailable = await Assert.ThrowsAsync<SendMessageException>(() => SendAsync(messaging, "2001", "Your letter is ready.", "SMS"));

            // The refusal keeps the server's message, error code and 400 status. The 503 comes
            // back as ServiceUnavailable in the same exception type.
            Assert.Equal(("Patient Email Address Unknown", 9192, HttpStatusCode.BadRequest), (noEmail.Message, noEmail.ErrorCode, noEmail.StatusCode));
            Assert.Equal(HttpStatusCode.ServiceUnavailable, unavailable.StatusCode);
        }

        [Fact]
        public async Task ImproveWithAiAndTheCareSummaryAreMadeFromWhatTheyAreSent()
        {
            var (user, messaging, _) = await SignInAsync();
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);
            // Four copies of a 59-character sentence joined by two spaces make 4 × 59 + 3 × 2 =
            // 242 characters, well over one 160-character SMS.
            var original = string.Join("  ", Enumerable.Repeat("Please remember to bring your inhaler to the asthma clinic.", 4));
            var summaryFile = HostsFixture.NewFolder() + "summary.pdf";

            var improved = await messaging.ImproveMessageWithAI(new ImproveMessageWithAIRequest { OriginalMessage = original });
            var summary = await connect.CreatePatientCareSummary("2001");
            // The summary is created first to get a request id, then retrieved into the file by
            // that id.
            await connect.RetrievePatientCareSummary(summary.RequestId, summaryFile);

            Assert.Equal(original, improved.OriginalMessage);
            // The shortened text keeps the first sentence and starts the next one after a single
            // space, and its length must be between 1 and 160.
            Assert.StartsWith("Please remember to bring your inhaler to the asthma clinic. Please", improved.ShortenedMessage);
            Assert.InRange(improved.ShortenedMessage.Length, 1, 160);
            Assert.Contains("NHS number: 9434765919", File.ReadAllText(summaryFile));
        }
    }
}
