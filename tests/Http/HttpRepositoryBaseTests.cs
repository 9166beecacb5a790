/*
 * Checks how a failed HTTP call surfaces from a repository. The backend answers the next
 * exclude-sending request with 503. The call must then throw an UpdateDataException whose inner
 * ConnectException carries the status, an error code and the status name as details. Its message
 * must start with the backend's URL.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using TordeNia.DataAccess.Http;
using TordeNia.DataAccess.Patient;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess;
using Xunit;

namespace TordeNia.Tests.Http
{
    [Collection(HostsCollection.Name)]
    public class HttpRepositoryBaseTests
    {
        private readonly HostsFixture _hosts;

        public HttpRepositoryBaseTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task AServerErrorComesBackAsTheBackendsConnectError()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var patients = new PatientRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
            // The endpoint is passed with a leading slash, in request-path form; 503 is what the
            // assertions below read back as ServiceUnavailable.
            _hosts.Backend.FailNext("/" + _hosts.EndPoints.ExcludeSending, 503);

            var error = await Assert.ThrowsAsync<UpdateDataException>(() => patients.SetExcludeSendingAsync(2001, true));

            var connectError = Assert.IsType<ConnectException>(error.InnerException);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, connectError.StatusCode);
            Assert.Equal("ERROR_CODE_7", connectError.Message);
            Assert.Equal("ServiceUnavailable", connectError.Details);
            Assert.StartsWith(_hosts.Hosts.Backend.Url, error.Message);
        }
    }
}
