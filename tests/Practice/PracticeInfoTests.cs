/*
 * Reads practice-level data through TordeNiaConnectRepository: the signed-in practice's name, API
 * key and triage flag, and its SMS and email character limits. A version check that tells an
 * outdated client it is disabled is also covered, and it runs with no signed-in user.
 */
using System.Net;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.Practice
{
    [Collection(HostsCollection.Name)]
    public class PracticeInfoTests
    {
        private readonly HostsFixture _hosts;

        public PracticeInfoTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task PracticeInfoAndItsMessageSettingsComeFromTheBackend()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            var practice = connect.GetPracticeInfo(user.LoggedInToken);
            // The SMS and email settings are fetched asynchronously, while GetPracticeInfo above
            // is a blocking call.
            var sms = await connect.GetSMSSettingsAsync(user.LoggedInToken);
            var email = await connect.GetEmailSettingsAsync(user.LoggedInToken);

            Assert.Equal(HttpStatusCode.OK, practice.StatusCode);
            Assert.Equal("Riverside Surgery", practice.PracticeName);
            Assert.Equal("riverside-api-key", practice.GlobalSystemSettings.BuddyAPIKey);
            Assert.True(practice.EnableTriage);
            Assert.Equal(612, sms.CharLimit);
            // The last entry of CharLimitsMulti equals CharLimit, 612.
            Assert.Equal(new[] { 160, 306, 459, 612 }, sms.CharLimitsMulti);
            Assert.Equal(5000, email.CharLimit);
        }

        [Fact]
        public void VersionCheckDisablesAVersionBelowTheBackendsMinimum()
        {
            // The null user shows that the version check works without a sign-in.
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, null, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            var old = connect.VersionCheck2("toolbar", "0.9.0");
            // The fixture's own version is the one expected to pass the check.
            var current = connect.VersionCheck2("toolbar", HostsFixture.Version);

            // An outdated version still gets status OK: being disabled is reported in the body
            // with a non-empty message, not as an HTTP error.
            Assert.Equal(HttpStatusCode.OK, old.StatusCode);
            Assert.True(old.disabled);
            Assert.False(string.IsNullOrEmpty(old.message));
            Assert.False(current.disabled);
        }
    }
}
