/*
 * Checks the reference-data service against the shared backend. It covers a coded-term search
 * matched either by term text or by code, and the practice's lists of users and teams, each read
 * after signing in as the same test user.
 */
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Tests.Hosts;
using Xunit;

namespace TordeNia.Tests.InTray
{
    [Collection(HostsCollection.Name)]
    public class ReferenceDataTests
    {
        private readonly HostsFixture _hosts;

        public ReferenceDataTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>
        /// Each test signs in afresh and builds the service over that signed-in user.
        /// </summary>
        private async Task<ReferenceDataService> SignInAsync()
        {
            var user = await _hosts.SignInAsync("c.singh", "Riverside-3");
            return new ReferenceDataService(_hosts.ClientFactory, user, _hosts.LoggerFactory, _hosts.EndPoints);
        }

        [Fact]
        public async Task CodedTermsAreFoundByTermOrByCode()
        {
            var referenceData = await SignInAsync();

            var byTerm = await referenceData.GetCodedTermsAsync("asthma");
            var byCode = await referenceData.GetCodedTermsAsync("4405");

            Assert.Equal("asthma", byTerm.SearchQuery);
            // Codes are sorted before comparing, so the order the search returns them in does not
            // matter. The user names below, by contrast, are compared in the order they are
            // returned.
            Assert.Equal(new[] { "195967001", "370202007", "401191002" }, byTerm.Results.Select(t => t.Code).OrderBy(c => c));
            Assert.Equal("Type 2 diabetes mellitus", Assert.Single(byCode.Results).Term);
        }

        [Fact]
        public async Task TheUsersAndTeamsOfThePracticeAreListed()
        {
            var referenceData = await SignInAsync();

            var usersAndTeams = await referenceData.GetUsersAndTeamsAsync();

            Assert.Equal(new[] { "Alice Carter", "Ben Okafor", "Chandra Singh" }, usersAndTeams.Users.Select(u => u.Name));
            Assert.Equal(new[] { "11", "12", "13" }, usersAndTeams.Teams.Select(t => t.Id));
        }
    }
}
