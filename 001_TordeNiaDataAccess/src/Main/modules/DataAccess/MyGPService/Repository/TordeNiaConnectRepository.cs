using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.DataAccess;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TordeNia.Widget;


using TordeNia.DataAccess.ReferenceData;
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.MyGPService.Repository;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using TordeNia.Widget.Patient;
using TordeNia.DataAccess;
using System.Linq;
using TordeNia.DataAccess.Data;
using TordeNia.DataAccess.Authentication;

namespace TordeNia.Widget.MyGPService.Repository
{
	public class TordeNiaConnectRepository : HttpRepositoryBase, ITordeNiaConnectRepository
	{
		private readonly IEndPoints _endPoints;
		private readonly IReferenceDataService _referenceDataService;


        private Dictionary<string, GetPracticeInfoResponse> CachedPracticeInfoResponse
            = new Dictionary<string, GetPracticeInfoResponse>();
        private Dictionary<string, DateTime> CachedPracticeInfoResponseTimes
            = new Dictionary<string, DateTime>();

        private readonly double _cacheValidity = (double)TimeSpan.FromSeconds(60).TotalMilliseconds;

        private Dictionary<string, UsersAndTeamsResponse> CachedUsersAndTeamsResponse
          = new Dictionary<string, UsersAndTeamsResponse>();

		public TordeNiaConnectRepository(IEndPoints endPoints, ILoggedInTokenProvider tokenProvider, IBuddyHttpClientFactory clientFactory, IReferenceDataService referenceDataService, IBuddyLoggerFactory loggerFactory) :base(tokenProvider, endPoints, clientFactory)
		{
			_referenceDataService = referenceDataService;
			Logger = loggerFactory.GetLoggerFor<TordeNiaConnectRepository>();
			_endPoints = endPoints;
		}
		protected override IBuddyLogger Logger { get; }


		public AuthenticationResponse PostAuthenticate(string userReference, bool extended, string version, string installationContext)
		{
			AuthenticationResponse authenticationResponse = new AuthenticationResponse();
			string url = _endPoints.ToString();

			using (var client = new System.Net.WebClient())
			{
				if (string.IsNullOrEmpty(url))
				{
					throw new Exception();
				}

				try
				{

					client.Headers.Clear();
					client.Headers.Add("Content-Type", "application/json");

					GetAuthenticationTokenByGuidRequest body = new GetAuthenticationTokenByGuidRequest();
					body.clientReference = userReference;
					body.extended = extended.ToString().ToLower();
					body.version = version;
					body.installationContext = installationContext;

					string data = JsonConvert.SerializeObject(body);

					client.BaseAddress = url;

					string requestAddress = string.Format("{0}/Authentication/PostAuthenticate", url);

					string response = client.UploadString(requestAddress, data);

					authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(response);

					authenticationResponse.HttpStatusCode = HttpStatusCode.OK;
				}
				catch (WebException ex)
				{
					var errResponse = ex.Response;

					if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
					{
						authenticationResponse.HttpStatusCode = HttpStatusCode.Unauthorized;
					}

					else if(errResponse != null)
					{

						if ((int)((HttpWebResponse)errResponse).StatusCode == 400)
						{
							authenticationResponse.HttpStatusCode = HttpStatusCode.BadRequest;
						}
						else if ((int)((HttpWebResponse)errResponse).StatusCode == 401)
						{
							authenticationResponse.HttpStatusCode = HttpStatusCode.Unauthorized;
						}
						else if ((int)((HttpWebResponse)errResponse).StatusCode == 404)
						{
							authenticationResponse.HttpStatusCode = HttpStatusCode.NotFound;
						}
                        else
                        {
                            authenticationResponse.HttpStatusCode = ((HttpWebResponse)errResponse).StatusCode;
                        }

					}
					else
					{
						authenticationResponse.HttpStatusCode = HttpStatusCode.Forbidden;
					}
				}
			}


			return authenticationResponse;
		}
		public async Task<DeleteResponse> DeleteGUIDAsync(string token, string guid)
		{
			var url = _endPoints;

			DeleteResponse result = new DeleteResponse();

			using (var client = GetHttpClient())
			{
				client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
				var response = await client.DeleteAsync($"{url}/Patient/DeleteGUIDRecord/{guid}").ConfigureAwait(false);

				result.HttpStatusCode = response.StatusCode;
			}
			return result;

		}
		public GetPracticeInfoResponse GetPracticeInfo(string token)
        {
            if (CachedPracticeInfoResponse.ContainsKey(token))
            {
                if (CachedPracticeInfoResponseTimes.ContainsKey(token))
                {
                    DateTime currenttime = DateTime.Now;
                    TimeSpan timeDifference = currenttime - CachedPracticeInfoResponseTimes[token];
                    if (timeDifference.TotalMilliseconds <= _cacheValidity)
                    {
                        return CachedPracticeInfoResponse[token];
                    }
                }
            }

			var url = _endPoints.ToString();
			var result = new GetPracticeInfoResponse();

			result.HttpStatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise
			using (var client = new System.Net.WebClient())
			{
				client.BaseAddress = url;
				client.Headers.Add("Authorization", $"Bearer {token}");
				var response = client.DownloadString("Practice/PracticeInfo");

				result = JsonConvert.DeserializeObject<GetPracticeInfoResponse>(response);
				result.HttpStatusCode = HttpStatusCode.OK;
			}
            if (CachedPracticeInfoResponseTimes.ContainsKey(token))
            {
                CachedPracticeInfoResponseTimes[token] = DateTime.Now;
            }
            else
            {
                CachedPracticeInfoResponseTimes.Add(token, DateTime.Now);
            }
            if (CachedPracticeInfoResponse.ContainsKey(token))
            {
                CachedPracticeInfoResponse[token] = result;
            }
            else
            {
                CachedPracticeInfoResponse.Add(token, result);
            }
            return result;
		}

        public async Task<UsersAndTeamsResponse> GetUsersAndTeamsAsync(string token)
        {
            if (this.CachedUsersAndTeamsResponse != null)
            {
                if (CachedUsersAndTeamsResponse.ContainsKey(token))
                {
                    return CachedUsersAndTeamsResponse[token];
                }
            }

            var result = await _referenceDataService.GetUsersAndTeams();
            CachedUsersAndTeamsResponse[token] = result;
            return result;
        }

		public GetCombinedPatientDataResult GetCombinedPatientInfo(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetCombinedPatientDataResult result = new GetCombinedPatientDataResult();

			using (var client = new WebClient())
			{
				try
				{
					client.Headers.Clear();

					client.Headers.Add("Authorization", $"Bearer {token}");
					client.Headers.Add("Accept", "application/json");
					client.BaseAddress = url;

					string requestUrl = $"Patient/GetCombinedPatientInfo/{patientNumber}";

					string rawResponse = client.DownloadString(requestUrl);

					result = JsonConvert.DeserializeObject<GetCombinedPatientDataResult>(rawResponse);

					result.HttpStatusCode = HttpStatusCode.OK;
				}
				catch (WebException ex)
				{
					var response = ex.Response;

					if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
					{
						result.HttpStatusCode = HttpStatusCode.Unauthorized;
					}
					else if(response != null)
					{
						var statusCode = ((HttpWebResponse)response).StatusCode;

						if ((int)statusCode == 404)
						{
							result.HttpStatusCode = HttpStatusCode.NotFound;
						}
						else
						{
							result.HttpStatusCode = HttpStatusCode.Forbidden;
						}
					}
				}
			}
			return result;
		}

		public AddPatientResult AddPatient(string token, PatientUpdate patient)
		{
			AddPatientResult addPatientResult = new AddPatientResult();

			string url = _endPoints.ToString();

			try
			{
				using (var client = new WebClient())
				{
					{
						client.Headers.Clear();
						client.Headers.Add("Content-Type", "application/json");
						client.Headers.Add("Authorization", $"Bearer {token}");
						client.Headers.Add("Accept", "application/json");
						client.BaseAddress = url;

						var request = new AddPatientRequest();
						request.gender = patient.gender;
						request.email = patient.email;
						request.firstNames = patient.firstNames;
						request.surname = patient.surname;
						request.dateOfBirth = patient.dateOfBirth;
						request.mobilePhoneNumber = patient.mobilePhoneNumber;
						request.homePhoneNumber = patient.homePhoneNumber;
						request.patientId = patient.patientId;
						request.postcode = patient.postcode;

						var data = JsonConvert.SerializeObject(request);

						string response = client.UploadString("Patient/AddPatient", data);

						addPatientResult = (JsonConvert.DeserializeObject<AddPatientResult>(response));
						addPatientResult.HttpStatusCode = HttpStatusCode.OK;
					}
				}
			}
			catch (WebException ex)
			{
				var errResponse = ex.Response;
				var err = errResponse != null ? new StreamReader(errResponse.GetResponseStream()).ReadToEnd() : null;
				var response = ex.Response;

				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					addPatientResult.HttpStatusCode = HttpStatusCode.Unauthorized;
				}
				else if(response != null)
				{
					if ((int)((HttpWebResponse)response).StatusCode == 400)
					{
						addPatientResult.HttpStatusCode = HttpStatusCode.BadRequest;
					}
					else
					{
						var connectError = this.GetConnectErrorAsync(err);
						if (connectError != null)
						{
							throw new WebException(connectError.Result?.userMessage, WebExceptionStatus.ProtocolError);
						}

                        addPatientResult.HttpStatusCode = HttpStatusCode.InternalServerError;

                    }
				}
			}
			catch (Exception exception)
			{
				Logger.LogError(exception, nameof(AddPatient), nameof(patient));
			}
			return addPatientResult;
		}

		public async Task<ConnectError> GetConnectErrorAsync(string content)
		{
			try
			{
				var patientSearchResponse = await GetDataFromContentAsync<ConnectErrorResponse>(content);
				return patientSearchResponse.Results.First();
			}
			catch
			{
				return null;
			}
		}
		protected static async Task<T> GetDataFromContentAsync<T>(string content)
		{
			try
			{
				var response = JsonConvert.DeserializeObject<T>(content);
				return response;

			}
			catch (Exception exception)
			{
				throw new Exception("Error Serializing Data from Connect", exception);
			}
		}

		public TordeNia.Widget.talnoVikApi.GetPatientResult syncGetPatientInfo(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			TordeNia.Widget.talnoVikApi.GetPatientResult result = new GetPatientResult();

			try
			{
				using (var client = new System.Net.WebClient())
				{
					client.Headers.Clear();

					client.Headers.Add("Authorization", $"Bearer {token}");
					client.Headers.Add("Accept", "application/json");
					client.BaseAddress = url;

					string requestUrl = $"Patient/GetPatientInfo/{patientNumber}";

					string rawResponse = client.DownloadString(requestUrl);

					result.patient = JsonConvert.DeserializeObject<TordeNia.Widget.Patient.clsPatient>(rawResponse);

					result.HttpStatusCode = HttpStatusCode.OK;
				}
			}
			catch (WebException ex)
			{
				var response = ex.Response;

				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					result.HttpStatusCode = HttpStatusCode.Unauthorized;
				}
				else if(response != null)
				{
					var statusCode = ((HttpWebResponse)response).StatusCode;

					if ((int)statusCode == 404)
					{
						result.HttpStatusCode = HttpStatusCode.NotFound;
					}
					else
					{
						result.HttpStatusCode = HttpStatusCode.Forbidden;
					}
				}
			}
			return result;
		}

		public async Task<GetPatientV2Result> GetPatientInfoV2Async(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetPatientV2Result result = new GetPatientV2Result();
			using (var client = new HttpClient())
			{
				client.BaseAddress = new Uri(url);
				client.DefaultRequestHeaders.Accept.Clear();
				client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
				client.DefaultRequestHeaders.Add("Accept", "application/json");

				var response = await client.GetAsync($"{url}Patient/GetPatientInfo/{patientNumber}");

				using (response)
				{
					result.HttpStatusCode = response.StatusCode;

					if (response.IsSuccessStatusCode)
					{
						var rawResponse = response.Content.ReadAsStringAsync().Result;

						result.patient = JsonConvert.DeserializeObject<TordeNia.Widget.Patient.clsPatientV2>(rawResponse);
					}
					else
						result.HttpStatusCode = response.StatusCode;

				}
			}

			
			return result;
		}
		public GetPatientV2Result GetPatientInfoV2Synch(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetPatientV2Result result = new GetPatientV2Result();
			result.HttpStatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise

			try
			{
				using (var client = new System.Net.WebClient())
				{
					client.BaseAddress = url;
					client.Headers.Add("Authorization", $"Bearer {token}");

					var rawResponse = client.DownloadString($"Patient/GetPatientInfo/{patientNumber}");

					result.patient = JsonConvert.DeserializeObject<clsPatientV2>(rawResponse);
					result.HttpStatusCode = HttpStatusCode.OK;
				}
			}
			catch (System.Net.WebException ex)
			{
				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					result.HttpStatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.HttpStatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			return result;
		}

		public async Task<GetPatientCommunicationDetailsResult> GetPatientCommunicationChannelsAsync(string token, string patientNumber)
		{
			var url = _endPoints.ToString();

			var result = new GetPatientCommunicationDetailsResult();
			result.HttpStatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise

			using (var client = new System.Net.WebClient())
			{
				try
				{

					client.BaseAddress = url;
					client.Headers.Add("Authorization", $"Bearer {token}");

					var rawResponse = client.DownloadString($"Patient/GetCommunicationDetails/{patientNumber}");

					result.CommunicationDetails = JsonConvert.DeserializeObject<PatientCommunicationDetails>(rawResponse);

					result.HttpStatusCode = HttpStatusCode.OK;
				}

				catch (WebException ex)
				{
					if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError) // HTTP 5xx or 4xx
					{
						result.HttpStatusCode = HttpStatusCode.Unauthorized;
					}
					else
					{
						var httpResponse = ex.Response as HttpWebResponse;
						result.HttpStatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
					}
				}
			}

			return result;
		}

		public async Task<CreatePatientCareSummaryResponse> CreatePatientCareSummary(string patientId)
		{
			CreatePatientCareSummaryResponse result = new CreatePatientCareSummaryResponse();
			try
			{
				var request = new CreatePatientCareSummaryRequest();
				request.patientId = patientId;
			
				var content = await PostAsync<CreatePatientCareSummaryRequest>($"{_endPoints}CareSummary", request);

				result = await HttpRepositoryBase.GetDataFromContentAsync<CreatePatientCareSummaryResponse>(content);
			}
			catch (WebException ex)
			{
				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					result.HttpStatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.HttpStatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			catch (System.Exception e)
			{
				return null;
			}

			return result;
		}

		public async Task<RetrievePatientCareSummaryResponse> RetrievePatientCareSummary(string requestId, string fileName)
		{
			RetrievePatientCareSummaryResponse result = new RetrievePatientCareSummaryResponse();

			try
			{
				var request = new RetrievePatientCareSummaryRequest();
				request.DownloadId = requestId;

				var content = await PostAsync<RetrievePatientCareSummaryRequest>($"{_endPoints}CareSummary/Download", request);

				Stream stream = await content.ReadAsStreamAsync();

				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
				{
					await stream.CopyToAsync(fs);
				}

				stream.Close();
			}
			catch (WebException ex)
			{
				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					result.HttpStatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.HttpStatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			catch (System.Exception e)
			{

				return null;
			}

			return result;
		}

		public async Task<SMSSettings> GetSMSSettingsAsync(string token)
		{
			return GetPracticeInfo(token).smsSettings;
		}

		public async Task<EmailSettings> GetEmailSettingsAsync(string token)
		{
			return GetPracticeInfo(token).emailSettings;
		}

		private HttpClient GetNewSystemHealthCheckClient()
		{
			var client = new HttpClient();

			client.Timeout = TimeSpan.FromSeconds(60);
			client.BaseAddress = new Uri(_endPoints.ToString());
			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			return client;
		}

		public VersionCheckResponse VersionCheck2(string buddyRequest, string version)
		{
			var url = _endPoints.ToString();

			VersionCheckResponse response = new VersionCheckResponse();
			response.HttpStatusCode = HttpStatusCode.BadRequest; // Until we hear otherwise

			try
			{
				using (var client = new System.Net.WebClient())
				{
					client.BaseAddress = url;
					client.Headers.Add("BuddyRequest", buddyRequest);

					var message = client.DownloadString($"Mobile/VersionCheck2/{version}");

					response = JsonConvert.DeserializeObject<VersionCheckResponse>(message);
					response.HttpStatusCode = HttpStatusCode.OK;
				}
			}
			catch (System.Net.WebException ex)
			{
				Logger.LogError(ex, ex.Message, nameof(VersionCheck2));
				if ((int)ex.Status == (int)WebExceptionStatus.ProtocolError)
				{
					response.HttpStatusCode = HttpStatusCode.Forbidden;
				}
				else
				{
					response.HttpStatusCode = HttpStatusCode.InternalServerError;
				}
			}
			return response;
		}
	}
}
