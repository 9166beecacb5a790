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
        private readonly ILoggedInTokenProvider _loggedInTokenProvider;

        private readonly IEndPoints _endPoints;

        public SelfbookSlotTypeRepository(ILoggedInTokenProvider loggedInTokenProvider, IEndPoints endPoints)
        {
            _loggedInTokenProvider = loggedInTokenProvider;
            _endPoints = endPoints;
        }
        public async Task<GetSelfbookSlotTypesResponse> GetSelfbookSlotTypesAsync()
        {
            return await GetSelfbookSlotTypesAsync(string.Empty);
        }

        private async Task<GetSelfbookSlotTypesResponse> GetSelfbookSlotTypesAsync(string parameters)
        {
            var baseUrl = _endPoints.BaseUrl;
            var response = new GetSelfbookSlotTypesResponse();
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl + _endPoints.SelfbookGetSlotTypes);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("token", _loggedInTokenProvider.Token);

                    var httpResponse = await client.GetAsync(baseUrl + _endPoints.SelfbookGetSlotTypes);
                    response.SetStatusCode(httpResponse.StatusCode);

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        response = await httpResponse.Content.ReadAsAsync<GetSelfbookSlotTypesResponse>();

                    }
                }
            }
            catch (TaskCanceledException)
            {
                response.SetStatusCode(HttpStatusCode.RequestTimeout);
            }

            return response;
        }
         public List<SelfbookAppointmentType> GetAppointmentTypes()
        {

            return new List < SelfbookAppointmentType >
            {  new SelfbookAppointmentType { Code = "SDAY", DisplayText = "Routine Appointment" },
                new SelfbookAppointmentType { Code = "SFLU", DisplayText = "Flu Vaccination appointment" },
                new SelfbookAppointmentType { Code = "XXXX", DisplayText = "Other appointment" }
            };

        }
        public async Task<GetSelfbookSlotStaffResponse> GetSlotStaffAsync(string slotTypeId)
        {
            var baseUrl = _endPoints.BaseUrl;
            var response = new GetSelfbookSlotStaffResponse();
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl + _endPoints.SelfbookGetSlotStaff(slotTypeId));
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("token", _loggedInTokenProvider.Token);

                    var httpResponse = await client.GetAsync(baseUrl + _endPoints.SelfbookGetSlotStaff(slotTypeId));
                    response.SetStatusCode(httpResponse.StatusCode);

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        response = await httpResponse.Content.ReadAsAsync<GetSelfbookSlotStaffResponse>();

                    }
                }
            }
            catch (TaskCanceledException)
            {
                response.SetStatusCode(HttpStatusCode.RequestTimeout);
            }

            return response;
        }

    }

}
