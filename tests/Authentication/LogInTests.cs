using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TordeNia.DataAccess.Http;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Exceptions;
using TordeNia.Widget.Logon;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.Authentication
{
    /// <summary>
    /// Joining the xUnit collection gives these tests the collection's single HostsFixture instance
    /// and keeps them from running in parallel with other tests of that collection.
    /// </summary>
    [Collection(HostsCollection.Name)]
    public class LogInTests
    {
        private readonly HostsFixture _hosts;

        public LogInTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task LogInWithTheRightPasswordGivesTheUserOfThePracticeAndAReferenceToRefreshWith()
        {
            // Calls the fixture's authentication service directly, with no account manager or
            // accounts file involved.
            var session = await _hosts.Authentication.AuthenticateAsync("a.carter", "Riverside-1", HostsFixture.Version, HostsFixture.InstallationContext);

            Assert.Equal("a.carter", session.User.Id);
            Assert.Equal("Alice", session.User.FirstName);
            Assert.Equal("Carter", session.User.LastName);
            Assert.Equal("Clinician", session.User.UserLevel);
            Assert.Equal("P81001", session.User.OdsCode);
            Assert.Equal("P81001", session.User.PracticeId);
            Assert.True(session.User.TokenValidTo > DateTime.Now);
            Assert.False(string.IsNullOrEmpty(session.UserReference));
            // ReadJwtToken only decodes the token and does not check its signature, so this
            // compares the session reference handed back with the one carried in the token's
            // user_ref claim.
            Assert.Equal(session.UserReference, new JwtSecurityTokenHandler().ReadJwtToken(session.User.LoggedInToken).Claims.First(c => c.Type == "user_ref").Value);
        }

        [Fact]
        public async Task LogInWithAWrongPasswordRaisesServiceFailure()
        {
            // Only the password differs from the first test. ThrowsAsync requires exactly
            // ServiceFailureException, so a subclass of it would also fail the test.
            await Assert.ThrowsAsync<ServiceFailureException>(() =>
                _hosts.Authentication.AuthenticateAsync("a.carter", "Riverside-2", HostsFixture.Version, HostsFixture.InstallationContext));
        }

        [Fact]
        public async Task TokenRefreshGivesANewTokenForTheSameUserAndRefusesAnUnknownReference()
        {
            // SignInAsync gives a signed-in user whose session reference is the one
            // PostAuthenticate exchanges for a new token below.
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            var refreshed = connect.PostAuthenticate(user.Session.UserReference, false, HostsFixture.Version, HostsFixture.InstallationContext);
            // A fresh Guid matches no reference the backend issued. Both calls report through
            // their status code, so the unknown one must come back as 401 rather than throw.
            var unknown = connect.PostAuthenticate(Guid.NewGuid().ToString(), false, HostsFixture.Version, HostsFixture.InstallationContext);

            Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
            // The refreshed token must be a new one, yet its un claim must still name the user
            // whose reference was sent.
            Assert.NotEqual(user.LoggedInToken, refreshed.Token);
            Assert.Equal("b.okafor", new JwtSecurityTokenHandler().ReadJwtToken(refreshed.Token).Claims.First(c => c.Type == "un").Value);
            Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);
        }

        [Fact]
        public async Task LogOffEndsTheSessionAndLoggingInAgainKeepsTheNewSessionForTheNextStart()
        {
            // The accounts file, state and manager are new, so the only stored account is the one
            // added below, marked current and logged in.
            var accounts = NewAccounts();
            var state = NewState(new EventAggregator());
            var manager = NewAccountManager(accounts, state);
            var account = await AddAccountAsync(accounts, await _hosts.SignInAsync("c.singh", "Riverside-3"), isCurrent: true);

            Assert.True(await manager.TryCurrentUserLogOutAsync());

            // After log-off the current-account slot must be empty and the single stored account
            // kept but flagged logged out. The account object still holding the old reference must
            // no longer sign in by itself.
            Assert.Null(await accounts.GetCurrentAccoutAsync());
            Assert.False((await accounts.GetAccountsAsync()).Single().LoggedIn);
            Assert.False(await manager.TryAutoLogInAsync(account));

            // as the log-in window does when the user signs in again with the password
            var session = await manager.TryLogInAsync("c.singh", "Riverside-3");
            // The session from the password log-in is copied into the stored account and written
            // back, because the auto log-in below reads the current account back from the file.
            account.UserReference = session.UserReference;
            account.AccessToken = session.User.LoggedInToken;
            account.IsCurrent = true;
            await accounts.UpdateAccountAsync(account);
            // With the state's current user cleared, the check that it is c.singh can only pass if
            // the auto log-in sets it again.
            state.ClearCurrentUser();

            Assert.True(await manager.TryAutoLogInAsync(await accounts.GetCurrentAccoutAsync()));
            Assert.Equal("c.singh", state.CurrentUser.Id);
        }

        [Fact]
        public async Task SwitchAccountSignsInTheOtherStoredAccountAndTheToolbarFollowsTheNewUser()
        {
            var accounts = NewAccounts();
            var events = new EventAggregator();
            var changes = new List<CurrentUserChangedEvent>();
            // Each CurrentUserChangedEvent published on this aggregator is recorded in order. The
            // same aggregator goes into the state, so the recorded list shows the state's user
            // changes.
            events.Subscribe<CurrentUserChangedEvent>(this, changes.Add);
            var state = NewState(events);
            var manager = NewAccountManager(accounts, state);
            // Both accounts come from real sign-ins, but only the first is marked current, so the
            // auto log-in below picks a.carter.
            var first = await AddAccountAsync(accounts, await _hosts.SignInAsync("a.carter", "Riverside-1"), isCurrent: true);
            var second = await AddAccountAsync(accounts, await _hosts.SignInAsync("b.okafor", "Riverside-2"), isCurrent: false);

            // at start, the current account signs in by itself
            Assert.True(await manager.TryAutoLogInAsync(await accounts.GetCurrentAccoutAsync()));

            // as the account list does on picking the second account
            Assert.True(await manager.TryLogInAsync(second));
            // The flags are flipped on the in-memory objects and both accounts are written back,
            // which must leave b.okafor as the current account with both accounts still stored.
            first.IsCurrent = false;
            second.IsCurrent = true;
            await accounts.UpdateAccountAsync(second);
            await accounts.UpdateAccountAsync(first);

            Assert.Equal("b.okafor", state.CurrentUser.Id);
            // After the switch, the token held for the new user must not be out of date.
            Assert.False(state.IsTokenOutOfDate);
            // Exactly two changes are expected: from no user to a.carter at auto log-in, then from
            // a.carter to b.okafor on the switch. A third event, or no event for the switch, fails
            // these checks.
            Assert.Equal(new[] { null, "a.carter" }, changes.Select(c => c.OldBuddyUser?.Id));
            Assert.Equal(new[] { "a.carter", "b.okafor" }, changes.Select(c => c.NewBuddyUser.Id));
            Assert.Equal(2, (await accounts.GetAccountsAsync()).Count());
            Assert.Equal("b.okafor", (await accounts.GetCurrentAccoutAsync()).UserName);
        }

        [Fact]
        public async Task NhsMailSignInComesBackToTheToolbarWithAReferenceItSignsInWith()
        {
            // The callback server listens on a free port, standing in for the toolbar that the
            // NHSmail page sends the user back to.
            var port = HostsFixture.FreePort();
            var callback = new LocalHttpServer();
            var received = new TaskCompletionSource<HttpRequestData>();
            // Only the first request the callback server reports completes this task; TrySetResult
            // ignores any later ones.
            callback.DataRecieved += (sender, data) => received.TrySetResult(data);
            callback.OpenSocket("127.0.0.1", port);

            // the browser: the NHSmail page signs the user in and sends it back to the toolbar
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // With redirects off in this client, the test reads the Location header of the
            // backend's answer itself. It then sends that path and query to the callback port by
            // hand, as a browser following the redirect would.
            var signIn = await browser.PostAsync(_hosts.Hosts.Backend.Url + "nhsmail/login",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "a.carter", ["password"] = "Riverside-1" }));
            // The GET is started but not awaited yet. The test first waits for the callback server
            // to receive the request, then sets the page that server serves, and only then reads
            // the answer.
            var back = browser.GetAsync($"http://127.0.0.1:{port}{signIn.Headers.Location.PathAndQuery}");
            var request = await received.Task;
            callback.FileResponse = "<!DOCTYPE html><p>Signed in</p>";
            var page = await (await back).Content.ReadAsStringAsync();
            callback.Close();

            Assert.Equal("/login/", request.Path);
            // The query must be ?token= followed by the escaped reference. For ?token=ab%2Bc,
            // Substring(7) gives ab%2Bc, and unescaping that gives ab+c.
            var token = Uri.UnescapeDataString(request.Query.Substring("?token=".Length));
            var state = NewState(new EventAggregator());
            // A manager over a new, empty accounts file authenticates from the token alone, with
            // IsNHSMailAccount set. It must resolve the token to the user who signed in on the
            // NHSmail page.
            var session = await NewAccountManager(NewAccounts(), state)
                .AuthenticateAsync(new UserAccount { UserReference = token, IsNHSMailAccount = true });
            Assert.Equal("a.carter", session.User.Id);
            Assert.Contains("Signed in", page);
        }

        /// <summary>The accounts file on a new computer: the toolbar's data folder is not there yet.</summary>
        private static UserAccountRepository NewAccounts()
        {
            return new UserAccountRepository(new FolderLocations(Path.Combine(HostsFixture.NewFolder(), "files") + Path.DirectorySeparatorChar));
        }

        private BuddyState NewState(EventAggregator events)
        {
            // The aggregator passed in is the one this state publishes on, which is how the switch
            // test sees the user changes.
            return new BuddyState(_hosts.Settings, events, new Widget.Common.TimeProvider(), _hosts.LoggerFactory);
        }

        /// <summary>The account manager as the App's container builds it.</summary>
        private UserAccountManager NewAccountManager(UserAccountRepository accounts, BuddyState state)
        {
            // The version provider's repository gets the same state instance as the manager, so
            // both work on one current user.
            var versions = new ApplicationVersionProvider(
                new ApplicationRepository(state, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory, _hosts.Settings),
                _hosts.Settings, _hosts.LoggerFactory);
            // Authentication is the fixture's service, the same one the first two tests call
            // directly.
            return new UserAccountManager(accounts, _hosts.Authentication, versions, _hosts.LoggerFactory, state);
        }

        /// <summary>Keeps the signed-in user in the accounts file, as the log-in window does.</summary>
        private static async Task<UserAccount> AddAccountAsync(UserAccountRepository accounts, SignedInUser user, bool isCurrent)
        {
            // The reference and access token are those of the sign-in and LoggedIn is set. The
            // same object passed to AddAccountAsync is returned, so tests can change it and write
            // it back.
            var account = new UserAccount
            {
                UserName = user.Session.User.Id,
                FullName = user.Session.User.FullName,
                UserReference = user.Session.UserReference,
                AccessToken = user.LoggedInToken,
                LastLoggedIn = DateTime.Now,
                LoggedIn = true,
                IsCurrent = isCurrent,
            };
            await accounts.AddAccountAsync(account);
            return account;
        }
    }
}
