/*
 * Runs the NHS conditions search against the hosted backend. A repository is built over endpoints
 * that carry a content API key, and it searches on part of a condition's name. The matches come
 * back with links under the backend's address. A null key throws NHSConditionsSearchException,
 * while a wrong key returns a response with status Unauthorized.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TordeNia.DataAccess.NHS;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess;
using Xunit;

namespace TordeNia.Tests.Messaging
{
    [Collection(HostsCollection.Name)]
    public class NhsConditionsTests
    {
        private readonly HostsFixture _hosts;

        public NhsConditionsTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        // the key the practice information hands on
        private EndPoints EndPoints(string nhsContentApiKey)
        {
            // Builds a fresh EndPoints from the shared settings instead of using the fixture's, so
            // each test picks its own key.
            var endPoints = new EndPoints(_hosts.Settings);
            endPoints.SetNHSContentApiKey(nhsContentApiKey);
            return endPoints;
        }

        [Fact]
        public async Task ConditionsAreFoundByNameAndLinkToTheNhsWebsite()
        {
            // The valid key is read from the backend's practice object under GlobalSystemSettings,
            // so the test sends whatever key the backend expects.
            var endPoints = EndPoints((string)_hosts.Backend.Object("practice")["GlobalSystemSettings"]["NHSContentApiKey"]);

            var response = await new NHSConditionsRepository(endPoints).SearchConditions("asth");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var asthma = Assert.Single(response.Conditions);
            // The tuple checks the name and the link from FormattedUrl together; the link must be
            // the backend URL followed by nhs/conditions/asthma/.
            Assert.Equal(("Asthma", _hosts.Hosts.Backend.Url + "nhs/conditions/asthma/"), (asthma.Name, asthma.FormattedUrl(endPoints)));
        }

        [Fact]
        public async Task AMissingOrWrongContentApiKeyIsReported()
        {
            await Assert.ThrowsAsync<NHSConditionsSearchException>(() => new NHSConditionsRepository(EndPoints(null)).SearchConditions("asth"));
            var response = await new NHSConditionsRepository(EndPoints("not-the-key")).SearchConditions("asth");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
    }
}
