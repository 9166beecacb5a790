/*
 * Fetches self-book slot types and the staff for a slot type from a remote HTTP service, and also
 * supplies a fixed list of appointment types. Each HTTP call builds its own HttpClient, asks for
 * JSON and sends the logged-in token in a "token" header. The body is deserialized only when the
 * status is a success. Otherwise the caller gets an empty response that carries only the status
 * code. A cancelled request becomes RequestTimeout instead of an exception, while any other
 * exception reaches the caller.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.talnoVikApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace TordeNia.DataAccess.Selfbook
{
    public class SelfbookSlotTypeRepository : ISelfbookSlotTypeRepository
    {
        /// <summary>
        /// The token is read when each request is built, not in the constructor, so each call sends
        /// whatever token the provider holds at that time.
        /// </summary>
        private readonly ILoggedInTokenProvider _loggedInTokenProvider;

        private readonly IEndPoints _endPoints;

        public SelfbookSlotTypeRepository(ILoggedInTokenProvider loggedInTokenProvider, IEndPoints endPoints)
        {
            _loggedInTokenProvider = loggedInTokenProvider;
            _endPoints = endPoints;
        }
        public async Task<GetSelfbookSlotTypesResponse> GetSelfbookSlotTypesAsync()
        {
            // Passes an empty parameter string to the private overload, which builds its URL only
            // from the endpoint settings.
            return await GetSelfbookSlotTypesAsync(string.Empty);
        }

        private async Task<GetSelfbookSlotTypesResponse> GetSelfbookSlotTypesAsync(string parameters)
        {
            var baseUrl = _endPoints.ConnectHost;
            var response = new GetSelfbookSlotTypesResponse();
            try
            {
                using (var client = new HttpClient())
                {
                    // ConnectHost and the endpoint path are joined by plain concatenation, so any
                    // separating slash must already be in one of them.
                    client.BaseAddress = new Uri(baseUrl + _endPoints.SelfbookSlotTypes);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("token", _loggedInTokenProvider.LoggedInToken);

                    // GetAsync gets the same absolute URL, so the request does not rely on
                    // resolving a path against BaseAddress.
                    var httpResponse = await client.GetAsync(baseUrl + _endPoints.SelfbookSlotTypes);
                    // The status is set before the success check so that a failed call still
                    // reports it.
                    response.StatusCode = httpResponse.StatusCode;

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        response = await httpResponse.Content.ReadAsAsync<GetSelfbookSlotTypesResponse>();
                        // The deserialized object replaces the earlier one, so the status has to
                        // be copied onto it again.
                        response.StatusCode = httpResponse.StatusCode;

                    }
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its timeout as a TaskCanceledException, and this maps it to
                // 408.
                response.StatusCode = HttpStatusCode.RequestTimeout;
            }

            return response;
        }
         /// <summary>
         /// Builds a new list on each call, so a caller that changes it does not affect any other
         /// caller.
         /// </summary>
         public List<SelfbookAppointmentType> GetAppointmentTypes()
        {

            return new List < SelfbookAppointmentType >
            {  new SelfbookAppointmentType { Value = "SDAY", DisplayText = "Routine Appointment" },
                new SelfbookAppointmentType { Value = "SFLU", DisplayText = "Flu Vaccination appointment" },
                new SelfbookAppointmentType { Value = "XXXX", DisplayText = "Other appointment" }
            };

        }
        public async Task<GetSelfbookSlotStaffResponse> GetSlotStaffAsync(string slotTypeId)
        {
            var baseUrl = _endPoints.ConnectHost;
            var response = new GetSelfbookSlotStaffResponse();
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl + _endPoints.SelfbookSlotStaff(slotTypeId));
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("token", _loggedInTokenProvider.LoggedInToken);

                    // The slot type id is passed to the endpoint builder, which puts it into the
                    // URL. It is used twice, and both URLs must match.
                    var httpResponse = await client.GetAsync(baseUrl + _endPoints.SelfbookSlotStaff(slotTypeId));
                    response.StatusCode = httpResponse.StatusCode;

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        response = await httpResponse.Content.ReadAsAsync<GetSelfbookSlotStaffResponse>();
                        response.StatusCode = httpResponse.StatusCode;

                    }
                }
            }
            catch (TaskCanceledException)
            {
                response.StatusCode = HttpStatusCode.RequestTimeout;
            }

            return response;
        }

    }

}
