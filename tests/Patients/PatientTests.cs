/*
 * Covers patient lookups made by different signed-in practice users. PatientRepository runs a name
 * search. TordeNiaConnectRepository returns the combined record and contact channels. A round trip
 * writes the exclude-sending flag through one repository and reads it back through the other. Each
 * test signs in and builds its own repositories.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TordeNia.DataAccess.Patient;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.MyGPService.Repository;
using Xunit;

namespace TordeNia.Tests.Patients
{
    [Collection(HostsCollection.Name)]
    public class PatientTests
    {
        private readonly HostsFixture _hosts;

        public PatientTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task PatientSearchFindsThePatientsByName()
        {
            var user = await _hosts.SignInAsync("c.singh", "Riverside-3");
            var patients = new PatientRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);

            var response = await patients.PatientSearchAsync("jones");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The NHS numbers are sorted before comparing, because only the set matters here and
            // the search order is not asserted; exactly these two must come back.
            Assert.Equal(new[] { "9434765838", "9434765919" }, response.Results.Select(p => p.NhsNumber).OrderBy(n => n));
            // Name and ClientId are checked on the same entry, so a result matching only one of
            // them does not pass.
            Assert.Contains(response.Results, p => p.Name == "Mrs Mary Jones" && p.ClientId == "2001");
        }

        [Fact]
        public async Task PatientDetailsHoldTheRecordAndTheChannelsThePatientCanBeReachedOn()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            // The lookup is synchronous and keyed by NHS number. It returns three views of one
            // patient: the record, the V2 record whose id equals the ClientId the search reports,
            // and the communication details.
            var details = connect.GetCombinedPatientInfo(user.LoggedInToken, "9434765919");

            Assert.Equal(HttpStatusCode.OK, details.StatusCode);
            Assert.Equal("Jones", details.Patient.name.Single().family);
            Assert.Equal("1956-03-14", details.Patient.birthDate);
            Assert.Equal(2001, details.PatientV2.id);
            Assert.Equal("07700900101", details.PatientCommunicationDetails.MobileNumber);
            Assert.True(details.PatientCommunicationDetails.NHSAppEnrolled);
        }

        [Fact]
        public async Task SmsConsentSentForAPatientIsKeptByTheBackend()
        {
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            var patients = new PatientRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
            var connect = new TordeNiaConnectRepository(_hosts.EndPoints, user, _hosts.ClientFactory, null, _hosts.LoggerFactory);

            // The write addresses the patient by id 2002, while the reads use an NHS number; the
            // test relies on both naming the same patient.
            await patients.SetExcludeSendingAsync(2002, true);
            var excluded = (await connect.GetPatientInfoV2Async(user.LoggedInToken, "9434765870")).Patient.excludeSending;
            // Setting the flag back to false and reading after each write shows that the backend
            // keeps every change instead of returning a fixed value.
            await patients.SetExcludeSendingAsync(2002, false);
            var included = (await connect.GetPatientInfoV2Async(user.LoggedInToken, "9434765870")).Patient.excludeSending;

            // The asserts come after both writes, so the flag is cleared again even when the first
            // check would fail.
            Assert.True(excluded);
            Assert.False(included);
        }
    }
}
