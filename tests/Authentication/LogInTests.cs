using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Exceptions;
using TordeNia.Widget.Logon;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.Authentication
{
    [Collection(HostsCollection.Name)]
    public class LogInTests
    {
        private readonly HostsFixture _hosts;

        public LogInTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task LogInWithTheRightPasswordGivesTheUserAndAReferenceToRefreshWith()
        {
            var session = await _hosts.Authentication.AuthenticateAsync("a.carter", "Riverside-1", HostsFixture.Version, HostsFixture.InstallationContext);

            Assert.Equal("a.carter", session.User.Id);
            Assert.Equal("Alice", session.User.FirstName);
            Assert.Equal("Carter", session.User.LastName);
            Assert.Equal("Clinician", session.User.UserLevel);
            Assert.True(session.User.TokenValidTo > DateTime.UtcNow);
            Assert.False(string.IsNullOrEmpty(session.UserReference));
            Assert.Equal(session.UserReference, new JwtSecurityTokenHandler().ReadJwtToken(session.User.LoggedInToken).Claims.First(c => c.Type == "user_ref").Value);
        }

        [Fact]
        public async Task LogInWithAWrongPasswordRaisesServiceFailure()
        {
            await Assert.ThrowsAsync<ServiceFailureException>(() =>
                _hosts.Authentication.AuthenticateAsync("a.carter", "Riverside-2", HostsFixture.Version, HostsFixture.InstallationContext));
        }

        [Fact]
        public async Task TokenRefreshGivesANewTokenForTheSameUserAndRefusesAnUnknownReference()
        {
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            var refreshed = connect.PostAuthenticate(user.Session.UserReference, false, HostsFixture.Version, HostsFixture.InstallationContext);
            var unknown = connect.PostAuthenticate(Guid.NewGuid().ToString(), false, HostsFixture.Version, HostsFixture.InstallationContext);

            Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
            Assert.NotEqual(user.LoggedInToken, refreshed.Token);
            Assert.Equal("b.okafor", new JwtSecurityTokenHandler().ReadJwtToken(refreshed.Token).Claims.First(c => c.Type == "un").Value);
            Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);
        }

        [Fact]
        public async Task LogOffEndsTheSessionAndTheAccountIsNoLongerCurrent()
        {
            var accounts = new UserAccountRepository(new FolderLocations());
            var user = await _hosts.SignInAsync("c.singh", "Riverside-3");
            var account = await AddAccountAsync(accounts, user, isCurrent: true);

            await _hosts.Authentication.LogoutAsync(account.UserReference, account.AccessToken);
            await accounts.LoggedoutAsync(account, false);

            Assert.Null(await accounts.GetCurrentAccoutAsync());
            Assert.False((await accounts.GetAccountsAsync()).Single().LoggedIn);
            await Assert.ThrowsAsync<ServiceFailureException>(() =>
                _hosts.Authentication.AuthenticateAsync(account.UserReference, true, HostsFixture.Version, HostsFixture.InstallationContext));
        }

        [Fact]
        public async Task SwitchAccountSignsInTheOtherStoredAccountAndMakesItCurrent()
        {
            var accounts = new UserAccountRepository(new FolderLocations());
            var first = await AddAccountAsync(accounts, await _hosts.SignInAsync("a.carter", "Riverside-1"), isCurrent: true);
            var second = await AddAccountAsync(accounts, await _hosts.SignInAsync("b.okafor", "Riverside-2"), isCurrent: false);

            // as the account list does on picking the second account
            var session = await _hosts.Authentication.AuthenticateAsync(second.UserReference, true, HostsFixture.Version, HostsFixture.InstallationContext);
            first.IsCurrent = false;
            second.IsCurrent = true;
            await accounts.UpdateAccountAsync(second);
            await accounts.UpdateAccountAsync(first);

            Assert.Equal("b.okafor", session.User.Id);
            Assert.Equal(2, (await accounts.GetAccountsAsync()).Count());
            Assert.Equal("b.okafor", (await accounts.GetCurrentAccoutAsync()).UserName);
        }

        /// <summary>Keeps the signed-in user in the accounts file, as the log-in window does.</summary>
        private static async Task<UserAccount> AddAccountAsync(UserAccountRepository accounts, SignedInUser user, bool isCurrent)
        {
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

        private sealed class FolderLocations : IDirectoryLocationProvider
        {
            private readonly string _folder = HostsFixture.NewFolder();

            public string LocalDataFolder => _folder;
            public string CompanyFolder => _folder;
            public string BuddyFolder => _folder;
            public string WorkFolder => _folder;
            public string ImageCache => _folder;
            public string StorageFolder => _folder;
            public string WebBrowserProfilesFolder => _folder;
            public string DataFolder => _folder;
            public string AppParentFolder => _folder;
        }
    }
}
