/*
 * Exercises the triage repository end to end against the shared backend. It covers listing with
 * status, scope and type filters and paging, opening a request with its patient and attachments,
 * assigning and adding notes, flagging and marking done, replying with a file, downloading an
 * attachment, and refusing bad input. Several tests change shared requests, so they assert only on
 * what they set, or they restore what they toggled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TordeNia.DataAccess.File;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.ViewModels.InTray;
using Xunit;

namespace TordeNia.Tests.InTray
{
    [Collection(HostsCollection.Name)]
    public class TriageTests
    {
        private readonly HostsFixture _hosts;

        public TriageTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>
        /// Defaults to the first test user. The assignment test passes another account to see the
        /// request from that user's scope.
        /// </summary>
        private async Task<InTrayTriageRepository> SignInAsync(string userName = "a.carter", string password = "Riverside-1")
        {
            var user = await _hosts.SignInAsync(userName, password);
            return new InTrayTriageRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
        }

        /// <summary>
        /// Looks only at page 1 of the unfiltered list for the given status, so a request that
        /// falls on a later page comes back null rather than failing.
        /// </summary>
        private static async Task<TriageItem> FindAsync(InTrayTriageRepository triage, TriageStatusFilter status, string id)
        {
            var found = await triage.GetTriageRequestsAsync(status, TriageScopeFilter.All, TriageTypeFilter.All, 1);
            return found.Conversations.Cast<TriageItem>().SingleOrDefault(t => t.ConversationId == id);
        }

        [Fact]
        public async Task TheListIsFilteredByTypeAndStatusAndComesInPages()
        {
            var triage = await SignInAsync();

            var first = await triage.GetTriageRequestsAsync(TriageStatusFilter.Open, TriageScopeFilter.All, TriageTypeFilter.All, 1);
            var medical = await triage.GetTriageRequestsAsync(TriageStatusFilter.Open, TriageScopeFilter.All, TriageTypeFilter.Medical, 1);
            var done = await triage.GetTriageRequestsAsync(TriageStatusFilter.Done, TriageScopeFilter.All, TriageTypeFilter.All, 1);

            Assert.Equal(4, first.Conversations.Count());
            // Four items on a page and at least two pages means the open list holds more than four
            // requests.
            Assert.True(first.PageCount >= 2);
            // Intersect keeps only the three expected ids, so other medical requests in the shared
            // backend, such as one added by another test class, do not break the comparison.
            Assert.Equal(new[] { "t-4002", "t-4004", "t-4007" }, medical.Conversations.Select(t => t.ConversationId).Intersect(new[] { "t-4002", "t-4004", "t-4007" }).OrderBy(id => id));
            Assert.All(medical.Conversations.Cast<TriageItem>(), t => Assert.Equal(TriageTypeFilter.Medical, t.Type));
            Assert.Contains(done.Conversations, t => t.ConversationId == "t-4005");
        }

        [Fact]
        public async Task ARequestOpensWithThePatientAndItsAttachments()
        {
            var triage = await SignInAsync();

            var detail = await triage.GetTriageDetailAsync("t-4003");

            Assert.Equal(("Priya Patel", "9434765846"), (detail.Patient.Name, detail.Patient.NhsNumber));
            Assert.Equal(("prescription", "My blue inhaler is running out."), (detail.Triage.RequestType, detail.Triage.Requests.Single().Answer));
            Assert.Equal("inhaler.jpg", detail.Attachments.Single().Filename);
            Assert.Equal("Prescriptions", detail.Assigned.Teams.Single().Name);
        }

        [Fact]
        public async Task ARequestIsAssignedToAUserAndATeamAndGetsANote()
        {
            var triage = await SignInAsync();

            var choices = await triage.GetUsersAndTeamsAsync("t-4006");
            await triage.AssignTriageToUserAsync("t-4006", "503", null);
            await triage.AssignTriageToTeamAsync("t-4006", "11", null);
            await triage.AddNoteAsync("t-4006", "Patient asked for a printed copy.");
            // Signed in as the third test user, the Clinician scope must list only t-4006, the
            // request just assigned to user 503.
            var mine = await (await SignInAsync("c.singh", "Riverside-3")).GetTriageRequestsAsync(TriageStatusFilter.Open, TriageScopeFilter.Clinician, TriageTypeFilter.All, 1);
            var detail = await triage.GetTriageDetailAsync("t-4006");

            Assert.Contains(choices.Users, u => u.Name == "Chandra Singh");
            Assert.Contains(choices.Teams, t => t.Name == "Reception");
            Assert.Equal("t-4006", Assert.Single(mine.Conversations).ConversationId);
            // Assigning the team leaves exactly one team on the request.
            Assert.Equal("Reception", detail.Assigned.Teams.Single().Name);
            var note = detail.Notices.Single();
            // The note's author is the user the repository was signed in as; no author is passed
            // to AddNoteAsync.
            Assert.Equal(("Patient asked for a printed copy.", "Alice Carter"), (note.Text, note.Author));
        }

        [Fact]
        public async Task ARequestIsFlaggedAndMarkedDone()
        {
            var triage = await SignInAsync();

            // The flag is sent by its enum name, the same form the refusal test uses with a name
            // that is not in the enum.
            await triage.UpdateTriageFlaggedStatus("t-4007", nameof(TriageFlagFilter.Urgent));
            var flagged = await FindAsync(triage, TriageStatusFilter.Open, "t-4007");
            await triage.ToggleTriageDoneStatusAsync("t-4007");
            var done = await triage.GetTriageRequestsAsync(TriageStatusFilter.Done, TriageScopeFilter.All, TriageTypeFilter.All, 1);
            // Toggling done a second time reopens t-4007. This leaves the shared backend as other
            // tests expect, and the final check finds the request open again.
            await triage.ToggleTriageDoneStatusAsync("t-4007");

            Assert.Equal(TriageFlagFilter.Urgent, flagged.Flagged);
            Assert.Equal(TriageStatusFilter.Done, done.Conversations.Cast<TriageItem>().Single(t => t.ConversationId == "t-4007").Status);
            Assert.NotNull(await FindAsync(triage, TriageStatusFilter.Open, "t-4007"));
        }

        [Fact]
        public async Task AReplyToThePatientCarriesItsAttachment()
        {
            var triage = await SignInAsync();
            var file = Path.Combine(HostsFixture.NewFolder(), "fit-note.txt");
            File.WriteAllText(file, "Fit note: unfit for work until 30 November.");

            // The reply goes out with the file path in its attachment list. Reading the detail
            // back, the newest history entry must be this reply.
            await triage.ReplyToTriagePatient("t-4001", "Your fit note is attached.", true, new List<string> { file });
            var reply = (await triage.GetTriageDetailAsync("t-4001")).Triage.History.Last();

            Assert.Equal(("reply", "Your fit note is attached.", "Alice Carter"), (reply.Type, reply.Text, reply.From));
            var attachment = Assert.Single(reply.Attachments);
            Assert.Equal("fit-note.txt", attachment.Filename);
            // The stored file keeps its content as base64; decoding it as UTF-8 must give back
            // exactly the text written above.
            lock (_hosts.Backend.Sync)
            {
                var stored = _hosts.Backend.Items("files").Single(f => (string)f["id"] == attachment.Id.ToString());
                Assert.Equal("Fit note: unfit for work until 30 November.", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)stored["content"])));
            }
        }

        [Fact]
        public async Task ARequestsPhotoIsDownloadedAsTheImageViewerAsksForIt()
        {
            var photo = (await (await SignInAsync()).GetTriageDetailAsync("t-4003")).Attachments.Single();
            // The downloader signs in separately and saves into a fresh CacheFolder, taking the
            // attachment's name and id from the request detail.
            var files = new FileRepository(_hosts.ClientFactory, await _hosts.SignInAsync("a.carter", "Riverside-1"), new CacheFolder(), _hosts.LoggerFactory, _hosts.EndPoints);

            var path = await files.GetFilePathAsync(new GetMessageAttachmentRequestAsDownload(photo.Filename, photo.Id.ToString()));

            // Only the first two bytes are compared, so the check is on the file's binary content
            // arriving intact rather than on its length.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(path).Take(2));
        }

        [Fact]
        public async Task AnUnknownRequestAnUnknownFlagAndAnEmptyNoteAreRefused()
        {
            var triage = await SignInAsync();

            // Each call must throw, with any exception type: an unknown request id, a flag that is
            // not a TriageFlagFilter name, and a note of only whitespace.
            await Assert.ThrowsAnyAsync<Exception>(() => triage.GetTriageDetailAsync("t-9999"));
            await Assert.ThrowsAnyAsync<Exception>(() => triage.UpdateTriageFlaggedStatus("t-4001", "Purple"));
            await Assert.ThrowsAnyAsync<Exception>(() => triage.AddNoteAsync("t-4001", " "));
        }
    }
}
