/*
 * Exercises the failed-message side of the in-tray as seed user b.okafor: listing failures as open
 * or done, opening one by its outgoing id, retrying, and toggling one to done. Each test signs in
 * again through the collection's shared fixture, but the backend data it changes is held by that
 * fixture. A change such as marking f-5002 done therefore remains in place for later reads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.FailedMessages;
using Xunit;

namespace TordeNia.Tests.InTray
{
    [Collection(HostsCollection.Name)]
    public class FailedMessageTests
    {
        private readonly HostsFixture _hosts;

        public FailedMessageTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>
        /// Signs in as b.okafor, whereas the other in-tray test classes here use a.carter.
        /// </summary>
        private async Task<InTrayRepository> SignInAsync()
        {
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            return new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
        }

        [Fact]
        public async Task FailedMessagesAreListedOpenOrDone()
        {
            var inTray = await SignInAsync();

            var open = (await inTray.GetFailedMessagesAsync(FailedMessageStatusFilter.Open, 1)).Conversations.Cast<FailedMessage>().ToList();
            var done = (await inTray.GetFailedMessagesAsync(FailedMessageStatusFilter.Done, 1)).Conversations.Cast<FailedMessage>().ToList();

            // Single also requires f-5001 to appear exactly once on the first page of open
            // failures; f-5004 must appear only under Done.
            var failed = open.Single(f => f.ConversationId == "f-5001");
            Assert.Equal(("Mary Jones", "07700900101", "2001"), (failed.Recipient, failed.RecipientEndpoint, failed.PatientId));
            Assert.DoesNotContain(open, f => f.ConversationId == "f-5004");
            Assert.Contains(done, f => f.ConversationId == "f-5004");
        }

        [Fact]
        public async Task AFailedMessageOpensWithRetryAllowedWhileNotDoneAndARetrySendsItAgainUnlessThePatientCannotBeReached()
        {
            var inTray = await SignInAsync();

            var failed = await inTray.GetConversationDetailByOutgoingIdAsync("f-5001");
            var done = await inTray.GetConversationDetailByOutgoingIdAsync("f-5004");
            var sent = await inTray.RetryFailedMessageAsync("f-5001");
            // f-5003 must be refused with ERROR_CODE_4, the case the test name gives as a patient
            // who cannot be reached.
            var refused = await inTray.RetryFailedMessageAsync("f-5003");
            var conversation = await inTray.GetConversationDetailAsync("c-3001");

            Assert.True(failed.ResetAllowed);
            Assert.False(done.ResetAllowed);
            Assert.Equal("9434765919", failed.PatientNhsNumber);
            Assert.Equal(("Your appointment on Monday has been moved to 11:00.", "failed"), (failed.Messages.Single().MessageText, failed.Messages.Single().DeliveryStatus));
            Assert.True(sent.Succeeded);
            // A successful retry of f-5001 is expected to append its text as the last message of
            // conversation c-3001.
            Assert.Equal("Your appointment on Monday has been moved to 11:00.", conversation.Messages.Last().MessageText);
            Assert.False(refused.Succeeded);
            Assert.Equal("ERROR_CODE_4", refused.ErrorCode);
        }

        [Fact]
        public async Task AFailedMessageIsMarkedDoneButAnUnknownOneIsRefused()
        {
            var inTray = await SignInAsync();

            var result = await inTray.ToggleFailedMessageStatusAsync("f-5002");
            var done = await inTray.GetFailedMessagesAsync(FailedMessageStatusFilter.Done, 1);

            Assert.True(result.Succeeded);
            Assert.Contains(done.Conversations, f => f.ConversationId == "f-5002");
            // An unknown id only needs to throw; the exception type is not pinned down.
            await Assert.ThrowsAnyAsync<Exception>(() => inTray.ToggleFailedMessageStatusAsync("f-9999"));
        }
    }
}
