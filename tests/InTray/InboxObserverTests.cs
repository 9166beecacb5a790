/*
 * Drives the in-tray and triage observers by hand. Each test builds an observer over the shared
 * backend fixture with a ManualTimer, so a poll runs only when the test awaits TickAsync. Between
 * ticks, the Add helper changes the backend the way a patient's message would, holding the
 * backend's Sync lock. Counters on the notification events, together with a captured
 * ObservingException, then show whether each change was reported, reported just once, or, after a
 * change of user, not reported at all.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.InTray
{
    /// <summary>
    /// Tests in this collection share one HostsFixture instance, so backend data added here, such
    /// as triage request t-4100, is still present for the other test classes in the same
    /// collection.
    /// </summary>
    [Collection(HostsCollection.Name)]
    public class InboxObserverTests
    {
        private readonly HostsFixture _hosts;

        public InboxObserverTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task ANewReplyFromAPatientIsNotifiedOnce()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var timer = new ManualTimer();
            var observer = new InboxObserver(new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory),
                _hosts.LoggerFactory, timer, _hosts.Settings, user, new EventAggregator());
            // failure keeps the last exception the observer reports. Every test asserts it is
            // null, so a failed poll cannot pass as "nothing new".
            var (replies, failure) = (0, (Exception)null);
            observer.NewMyReply += (s, e) => replies++;
            observer.ObservingException += (s, e) => failure = e;

            observer.Start();
            // The first tick loads what is already in the backend, so the unread count read next
            // is the baseline from before the new reply.
            await timer.TickAsync();
            var unread = observer.UnreadCount;
            // Appends a patient-authored message to conversation c-3002 and marks that
            // conversation unread again.
            Add("conversations", "c-3002", "messages", new JsonObject
            {
                ["id"] = "m-3002-3", ["authorType"] = "patient", ["messageText"] = "Can I come at 4pm instead?",
                ["createdAt"] = DateTime.UtcNow.ToString("o"), ["clinicalRecordStatus"] = "not saved", ["attachments"] = new JsonArray(),
            });
            // There are two ticks after one new message: the reply must be raised on the first
            // tick and not again on the second, which gives exactly 1.
            await timer.TickAsync();
            await timer.TickAsync();

            Assert.Null(failure);
            Assert.Equal(1, replies);
            Assert.Equal(unread + 1, observer.UnreadCount);
        }

        [Fact]
        public async Task ANewUnassignedTriageRequestIsNotified()
        {
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            var timer = new ManualTimer();
            var observer = new TriageInboxObserver(new InTrayTriageRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory),
                new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory),
                _hosts.LoggerFactory, timer, user, new EventAggregator());
            var (assigned, failure) = (0, (Exception)null);
            observer.TriageAssigned += (s, e) => assigned++;
            observer.ObservingException += (s, e) => failure = e;

            observer.Start();
            await timer.TickAsync();
            // A null id makes Add append a new top-level item to the triage collection. The empty
            // users and teams arrays leave the request unassigned.
            Add("triage", null, null, new JsonObject
            {
                ["id"] = "t-4100", ["patientId"] = 2002, ["requestType"] = "medical", ["flagged"] = "Normal", ["topic"] = "Cough",
                ["description"] = "I have had a cough for three weeks.", ["createdAt"] = DateTime.UtcNow.ToString("o"),
                ["doneAt"] = null, ["archivedAt"] = null, ["attachments"] = new JsonArray(),
                ["assigned"] = new JsonObject { ["users"] = new JsonArray(), ["teams"] = new JsonArray() },
            });
            await timer.TickAsync();

            Assert.Null(failure);
            Assert.Equal(1, assigned);
            Assert.Equal(1, observer.UnreadCount);
        }

        [Fact]
        public async Task AfterLogOffAndLogInAsAnotherUserWithNothingNewNothingIsNotified()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            // Each observer gets its own timer, so the inbox poll and the triage poll can be
            // driven separately.
            var (timer, triageTimer) = (new ManualTimer(), new ManualTimer());
            var inbox = new InboxObserver(new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory),
                _hosts.LoggerFactory, timer, _hosts.Settings, user, new EventAggregator());
            var triage = new TriageInboxObserver(new InTrayTriageRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory),
                new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory),
                _hosts.LoggerFactory, triageTimer, user, new EventAggregator());
            var (notified, failure) = (0, (Exception)null);
            inbox.NewMyReply += (s, e) => notified++;
            triage.TriageAssigned += (s, e) => notified++;
            inbox.ObservingException += (s, e) => failure = e;
            triage.ObservingException += (s, e) => failure = e;

            inbox.Start();
            triage.Start();
            await timer.TickAsync();
            await triageTimer.TickAsync();
            // ManualTimer's Stop does nothing, so the ticks that follow still reach the observers'
            // callbacks.
            inbox.Stop();
            triage.Stop();
            // Only the session of the same SignedInUser object is replaced. Both observers were
            // given that object, so from here on they act as the second user.
            user.Session = (await _hosts.SignInAsync("b.okafor", "Riverside-2")).Session;
            // the new user's log-in refreshes the stopped observers (CurrentUserChangedEvent), as a tick does
            await timer.TickAsync();
            await triageTimer.TickAsync();
            inbox.Start();
            triage.Start();
            // The ticks after restarting must find nothing new for the second user, so neither
            // event may fire.
            await timer.TickAsync();
            await triageTimer.TickAsync();

            Assert.Null(failure);
            Assert.Equal(0, notified);
        }

        /// <summary>Adds to the backend what a patient sends: to a list of one item of a collection, or to the collection.</summary>
        private void Add(string collection, string id, string list, JsonObject item)
        {
            // Takes the backend's Sync lock, as the other tests do when they read or change
            // Backend items.
            lock (_hosts.Backend.Sync)
            {
                var items = _hosts.Backend.Items(collection);
                // With no id, the item becomes a new member of the collection itself, and list is
                // not used.
                if (id == null)
                {
                    items.Add(item);
                    return;
                }

                // Every item whose id matches gets the new entry. If none matches, nothing is
                // added and no error is raised.
                foreach (var found in items)
                {
                    if ((string)found["id"] == id)
                    {
                        ((JsonArray)found[list]).Add(item);
                        // Setting isRead to false makes the conversation unread again, which is
                        // what moves the observer's unread count.
                        found["isRead"] = false;
                    }
                }
            }
        }

        /// <summary>The observers' timer, ticking when the test says so.</summary>
        private sealed class ManualTimer : ITimer
        {
            /// <summary>
            /// Holds the callback from the latest Set call; a later Set replaces it. The due time
            /// and period are ignored.
            /// </summary>
            private Func<Task> _callback;

            /// <summary>
            /// The synchronous overload is wrapped in Task.Run, so TickAsync can await either kind
            /// of callback.
            /// </summary>
            public void Set(Action callback, TimeSpan dueTime, TimeSpan period) => _callback = () => Task.Run(callback);

            public void Set(Func<Task> callback, TimeSpan dueTime, TimeSpan period) => _callback = callback;

            /// <summary>
            /// Start and Stop do nothing, so ticks come only from TickAsync.
            /// </summary>
            public void Start()
            {
            }

            public void Stop()
            {
            }

            /// <summary>
            /// Returns the callback's task, so the test awaits a whole poll before asserting.
            /// Before any Set there is no callback to run.
            /// </summary>
            public Task TickAsync() => _callback();
        }
    }
}
