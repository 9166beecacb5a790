/*
 * Sends patient calls to the Connect API using the logged-in token. SMS exclusion goes through the
 * base class's PostAsync. Patient search builds its own HttpClient, posts the search text as JSON
 * and returns the HTTP status plus, on success, the result items. A cancelled or timed-out search
 * yields a ServiceUnavailable status instead of an exception.
 */
using TordeNia.DataAccess.talnoVikApi;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Http;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net.Http.Formatting;

namespace TordeNia.DataAccess.Patient
{
    public class PatientRepository : HttpRepositoryBase, IPatientRepository
    {
        protected override IBuddyLogger Logger { get; }

        public PatientRepository(ILoggedInTokenProvider tokenProvider, IEndPoints endPoints, IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory) : base(tokenProvider, endPoints, clientFactory)
        {
            // Supplies the Logger that the base class declares abstractly, tagged with this type.
            Logger = loggerFactory.GetLoggerFor<PatientRepository>();
        }

        /// <summary>
        /// Sets whether SMS sending is excluded for the patient.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="excludeSending">if set to <c>true</c> [exclude sending].</param>
        /// <returns></returns>
        public async Task SetExcludeSendingAsync(int patientId, bool excludeSending)
        {
            //  Bundle up the request to the format the API needs
            var request = new SetConnectSmsConsentRequest();

            request.PatientId = patientId;
            request.ExcludeSending = excludeSending;

            //  Send the request
            var response = await PostAsync(EndPoints.ExcludeSending, request);
        }

        public async Task<PatientSearchResponse> PatientSearchAsync(string searchText)
        {
            var url = $"{EndPoints.ConnectHost}";
            var request = new PatientSearchRequest() { SearchText = searchText};

            var response = new PatientSearchResponse();

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(url);
                    // Clearing Accept first means only the configured content type is sent.
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(EndPoints.AwsAcceptedContent);
                    // The token is read at call time, so each search carries the current login.
                    httpClient.DefaultRequestHeaders.Add(EndPoints.TokenHeaderKey, TokenProvider.LoggedInToken);

                    var talnoVikResponse = await httpClient.PostAsJsonAsync($"{url}{EndPoints.SearchPatients}", request);

                    // The status is copied even on failure, and Results stays unset then, so
                    // callers must check StatusCode before reading results.
                    response.StatusCode = talnoVikResponse.StatusCode;

                    if (talnoVikResponse.IsSuccessStatusCode)
                    {
                        response.Results = await talnoVikResponse.Content.ReadAsAsync<System.Collections.Generic.IEnumerable<PatientSearchResponseItem>>();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient timeouts surface as TaskCanceledException; other exceptions still
                // propagate to the caller.
                response.StatusCode = HttpStatusCode.ServiceUnavailable;
            }

            return response;
        }
    }
}
