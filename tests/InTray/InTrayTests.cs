/*
 * Exercises the in-tray and triage repositories against the backend's seed data as user a.carter.
 * The tests cover paging and filtering the list, opening a conversation by id or outgoing message,
 * marking it read, closing and reopening, and assigning to a user and a team. They also cover
 * recording a filing on a message and cancelling a scheduled message. Several tests change backend
 * data held by the shared collection fixture and read their changes back within the same test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.InTray;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.Triage;
using Xunit;

namespace TordeNia.Tests.InTray
{
    [Collection(HostsCollection.Name)]
    public class InTrayTests
    {
        private readonly HostsFixture _hosts;

        public InTrayTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>
        /// Both repositories come from one sign-in, so triage changes show up in the in-tray reads.
        /// </summary>
        private async Task<(InTrayRepository InTray, InTrayTriageRepository Triage)> SignInAsync()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            return (new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory),
                new InTrayTriageRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory));
        }

        [Fact]
        public async Task TheListIsFilteredByStatusAndTypeAndComesInPages()
        {
            var (inTray, _) = await SignInAsync();

            var first = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Open, ConversationTypeFilter.All, null, 1);
            var second = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Open, ConversationTypeFilter.All, null, 2);
            var questionnaires = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Open, ConversationTypeFilter.PatientQuestionnaires, null, 1);

            // Six open conversations at four per page give two pages, the first full and the
            // second holding two. Together the two pages must hold exactly these six ids.
            Assert.Equal(2, first.PageCount);
            Assert.Equal(4, first.Conversations.Count());
            Assert.Equal(new[] { "c-3001", "c-3002", "c-3003", "c-3005", "c-3006", "c-3009" },
                first.Conversations.Concat(second.Conversations).Select(c => c.ConversationId).OrderBy(id => id));
            // c-3003 must be the only open questionnaire, and unread; the cast exposes LastName
            // and IsRead.
            var questionnaire = (ConversationSummary)Assert.Single(questionnaires.Conversations);
            Assert.Equal(("c-3003", "Patel", false), (questionnaire.ConversationId, questionnaire.LastName, questionnaire.IsRead));
        }

        [Fact]
        public async Task AConversationOpensWithItsMessagesAndStatusLogByIdOrByAnOutgoingMessage()
        {
            var (inTray, _) = await SignInAsync();

            var conversation = await inTray.GetConversationDetailAsync("c-3004");
            var byOutgoing = await inTray.GetConversationDetailByOutgoingIdAsync("m-3004-1");

            Assert.Equal("9434765919", conversation.PatientNhsNumber);
            // Messages come in order: the clinician's message first, then the patient's reply,
            // which is last.
            Assert.Equal(new[] { MessageAuthorType.Clinician, MessageAuthorType.Patient }, conversation.Messages.Select(m => m.AuthorType));
            Assert.Equal("Booked for Friday, thanks.", conversation.Messages.Last().MessageText);
            var change = Assert.Single(conversation.StatusChangeLog);
            Assert.Equal((ConversationStatus.Closed, "Carter"), (change.NewStatus, change.Clinician.LastName));
            // Opening by outgoing message m-3004-1 must give the same message ids in the same
            // order as opening c-3004 by id.
            Assert.Equal(conversation.Messages.Select(m => m.Id), byOutgoing.Messages.Select(m => m.Id));
        }

        [Fact]
        public async Task MarkingAConversationReadRecordsWhoReadThePatientsReply()
        {
            var (inTray, _) = await SignInAsync();

            await inTray.MarkCoversationAsReadAsync("c-3006");
            var conversation = await inTray.GetConversationDetailAsync("c-3006");

            Assert.True(conversation.IsRead);
            // The reader's full name is recorded on the patient's message, which Single requires
            // to be the only one from the patient.
            Assert.Equal("Alice Carter", conversation.Messages.Single(m => m.AuthorType == MessageAuthorType.Patient).ReadByName);
        }

        [Fact]
        public async Task AConversationIsClosedAndReopened()
        {
            var (inTray, _) = await SignInAsync();

            await inTray.UpdateConversationStatusAsync("c-3009", ConversationStatus.Closed);
            var closed = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Closed, ConversationTypeFilter.All, null, 1);
            await inTray.UpdateConversationStatusAsync("c-3009", ConversationStatus.Reopened);
            var reopened = await inTray.GetConversationDetailAsync("c-3009");

            Assert.Contains(closed.Conversations, c => c.ConversationId == "c-3009");
            // Reopening is logged as Open, not Reopened, after the Closed entry. The log of c-3009
            // must have held no entries before this test.
            Assert.Equal(new[] { ConversationStatus.Closed, ConversationStatus.Open }, reopened.StatusChangeLog.Select(e => e.NewStatus));
        }

        [Fact]
        public async Task AConversationIsAssignedToAUserAndToATeam()
        {
            var (inTray, triage) = await SignInAsync();
            // Selects conversations assigned to user 503, whose name the conversation detail must
            // show as Chandra Singh.
            var assignedTo = new ConversationExtendedFilter { UserIdFilter = "503" };

            await triage.AssignConversationToUserAsync("c-3002", "503");
            await triage.AssignConversationToTeamAsync("c-3002", "11");
            var forUser = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Open, ConversationTypeFilter.All, assignedTo, 1);
            var conversation = await inTray.GetConversationDetailAsync("c-3002");
            // Only the user assignment is removed, so the user-filtered list must come back empty
            // while team 11 stays assigned.
            await triage.RemoveConversationUserAssignmentAsync("c-3002", "503");
            var afterRemoval = await inTray.GetAllConversationsAsync(ConversationStatusFilter.Open, ConversationTypeFilter.All, assignedTo, 1);

            Assert.Equal("c-3002", Assert.Single(forUser.Conversations).ConversationId);
            Assert.Equal("Chandra Singh", Assert.Single(conversation.Messages.Last().Assigned.Users).Name);
            Assert.Equal("Reception", Assert.Single(conversation.Messages.Last().Assigned.Teams).Name);
            Assert.Empty(afterRemoval.Conversations);
        }

        [Fact]
        public async Task AnAssignmentTheServerFailsComesBackAsAnError()
        {
            var (_, triage) = await SignInAsync();
            // The team-assignment endpoint is a format string filled with the conversation id,
            // then given a leading slash to form the failing path.
            _hosts.Backend.FailNext("/" + string.Format(_hosts.EndPoints.AssignConversationToTeam, "c-3004"), 503);

            await Assert.ThrowsAnyAsync<Exception>(() => triage.AssignConversationToTeamAsync("c-3004", "11"));
        }

        [Fact]
        public async Task FilingAMessageInThePatientRecordIsRecordedOnTheMessage()
        {
            var (inTray, _) = await SignInAsync();

            // Marking as adding must return status Filing; marking as added must return the flag
            // set and a log naming the signed-in clinician.
            var filing = await inTray.MarkMessageAsAddingToPatientRecordAsync("m-3002-2");
            var filed = await inTray.MarkMessageAsAddedToPatientRecordAsync("m-3002-2");

            Assert.Equal(MessageFilingStatus.Filing, filing.FilingStatus);
            Assert.True(filed.IsAddedToPatientRecord);
            Assert.Equal("Carter", filed.PatientRecordUpdateLog.Clinician.LastName);
        }

        [Fact]
        public async Task AScheduledMessageIsCancelledButASentOneAndAnUnknownConversationAreRefused()
        {
            var (inTray, _) = await SignInAsync();

            // Cancelling c-3001, which holds sent message m-3001-1, must be refused, and that
            // message must still be there afterwards. Once scheduled c-3007 is cancelled, it can
            // no longer be opened.
            await Assert.ThrowsAnyAsync<Exception>(() => inTray.CancelScheduledMessageAsync("c-3001"));
            await inTray.CancelScheduledMessageAsync("c-3007");

            await Assert.ThrowsAnyAsync<Exception>(() => inTray.GetConversationDetailAsync("c-3007"));
            Assert.Contains((await inTray.GetConversationDetailAsync("c-3001")).Messages, m => m.Id == "m-3001-1");
        }
    }
}
