/*
 * Wraps calls to a remote practice and patient service behind ITordeNiaConnectRepository, using
 * the string form of the injected IEndPoints as the base address. Requests go through three
 * routes: WebClient calls, new or base-supplied HttpClient instances, and the base class PostAsync
 * helper. Most methods turn a WebException into an HttpStatusCode on the returned result object
 * instead of rethrowing it. Practice info is cached per token for 60 seconds, and the SMS
 * settings, email settings and inbox refresh interval are all read through that cache.
 * Users-and-teams data is cached per token with no expiry.
 */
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
		/// <summary>
		/// Its ToString() is the service base address. Some methods set it as BaseAddress and
		/// request a relative path, while others concatenate it with a path, either with or without
		/// a leading slash.
		/// </summary>
		private readonly IEndPoints _endPoints;
		private readonly IReferenceDataService _referenceDataService;


        /// <summary>
        /// Maps a bearer token to the last practice info fetched with it. GetPracticeInfo writes
        /// this and CachedPracticeInfoResponseTimes together, and a hit needs both keys to be
        /// present.
        /// </summary>
        private Dictionary<string, GetPracticeInfoResponse> CachedPracticeInfoResponse
            = new Dictionary<string, GetPracticeInfoResponse>();
        /// <summary>
        /// Records when each token's practice info was stored, using local DateTime.Now. This time
        /// is compared against _cacheValidity.
        /// </summary>
        private Dictionary<string, DateTime> CachedPracticeInfoResponseTimes
            = new Dictionary<string, DateTime>();

        /// <summary>
        /// The 60-second lifetime expressed in milliseconds (60000), so it can be compared directly
        /// with TimeSpan.TotalMilliseconds.
        /// </summary>
        private readonly double _cacheValidity = TimeSpan.FromSeconds(60).TotalMilliseconds;

        /// <summary>
        /// Users and teams keyed by token. Entries are only ever added or overwritten here and
        /// never expire or get removed, so a token sees its first fetched result for the life of
        /// this instance.
        /// </summary>
        private Dictionary<string, UsersAndTeamsResponse> CachedUsersAndTeamsResponse
          = new Dictionary<string, UsersAndTeamsResponse>();

		/// <summary>
		/// The token provider, end points and client factory go to HttpRepositoryBase, which
		/// supplies GetHttpClient and PostAsync.
		/// </summary>
		public TordeNiaConnectRepository(IEndPoints endPoints, ILoggedInTokenProvider tokenProvider, IBuddyHttpClientFactory clientFactory, IReferenceDataService referenceDataService, IBuddyLoggerFactory loggerFactory) :base(tokenProvider, endPoints, clientFactory)
		{
			_referenceDataService = referenceDataService;
			// Logger is a get-only override, so it can only be assigned here in the constructor.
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
				// This check sits outside the try below, so an empty base address escapes to the
				// caller as a plain Exception rather than becoming a status code.
				if (string.IsNullOrEmpty(url))
				{
					throw new Exception();
				}

				try
				{

					client.Headers.Clear();
					client.Headers.Add("Content-Type", "application/json");

					GetAuthenticationTokenByGuidRequest body = new GetAuthenticationTokenByGuidRequest();
					body.guid = userReference;
					// bool.ToString() yields "True" or "False", so the value is lower-cased to
					// send the string "true" or "false".
					body.extended = extended.ToString().ToLower();
					body.version = version;
					body.installationContext = installationContext;

					string data = JsonConvert.SerializeObject(body);

					// requestAddress below is absolute, so this BaseAddress does not change where
					// the request goes.
					client.BaseAddress = url;

					string requestAddress = string.Format("{0}/Authentication/PostAuthenticate", url);

					// UploadString with an address and data sends a POST and returns the response
					// body as a string.
					string response = client.UploadString(requestAddress, data);

					authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(response);

					// Set after deserializing, so OK replaces any status value that came back in
					// the JSON body.
					authenticationResponse.StatusCode = HttpStatusCode.OK;
				}
				catch (WebException ex)
				{
					// When this catch runs, authenticationResponse is still the empty object
					// created at the top, so only its StatusCode gets set. Non-WebException
					// failures, such as bad JSON, are not caught here.
					var errResponse = ex.Response;

					// A protocol error with no response object is reported as Unauthorized. A
					// failure with no response that is not a protocol error, such as a timeout or
					// a name lookup failure, falls to the final else and becomes Forbidden.
					if (ex.Status == WebExceptionStatus.ProtocolError && errResponse == null)
					{
						authenticationResponse.StatusCode = HttpStatusCode.Unauthorized;
					}

					else if(errResponse != null)
					{

						// Every branch in this block ends up copying the response's own status,
						// for example 404 gives NotFound and 500 gives InternalServerError.
						if (((HttpWebResponse)errResponse).StatusCode == HttpStatusCode.BadRequest)
						{
							authenticationResponse.StatusCode = HttpStatusCode.BadRequest;
						}
						else if (((HttpWebResponse)errResponse).StatusCode == HttpStatusCode.Unauthorized)
						{
							authenticationResponse.StatusCode = HttpStatusCode.Unauthorized;
						}
						else if (((HttpWebResponse)errResponse).StatusCode == HttpStatusCode.NotFound)
						{
							authenticationResponse.StatusCode = HttpStatusCode.NotFound;
						}
                        else
                        {
                            authenticationResponse.StatusCode = ((HttpWebResponse)errResponse).StatusCode;
                        }

					}
					else
					{
						authenticationResponse.StatusCode = HttpStatusCode.Forbidden;
					}
				}
			}


			return authenticationResponse;
		}
		/// <summary>
		/// Sends a DELETE with the given token. HttpClient does not throw on non-success statuses,
		/// so a 404 or 401 comes back as the StatusCode. Network failures propagate as exceptions.
		/// </summary>
		public async Task<DeleteResponse> DeleteGUIDAsync(string token, string guid)
		{
			var url = _endPoints;

			DeleteResponse result = new DeleteResponse();

			using (var client = GetHttpClient())
			{
				client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
				// Interpolating _endPoints calls its ToString(), and an explicit slash separates
				// it from the path.
				var response = await client.DeleteAsync($"{url}/Patient/DeleteGUIDRecord/{guid}").ConfigureAwait(false);

				result.StatusCode = response.StatusCode;
			}
			return result;

		}
		public GetPracticeInfoResponse GetPracticeInfo(string token)
        {
            // The cache check has three parts: the token is in both dictionaries and the entry is
            // at most 60000 ms old. For example, data stored at 10:00:00 is returned from cache at
            // 10:00:45 (45000 ms), but fetched again at 10:01:01 (61000 ms).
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

			result.StatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise
			// There is no try around this fetch, so a WebException goes straight to the caller and
			// the cache is left as it was.
			using (var client = new System.Net.WebClient())
			{
				client.BaseAddress = url;
				client.Headers.Add("Authorization", $"Bearer {token}");
				// This relative path is resolved against BaseAddress, and the request is a GET
				// that returns the body as a string.
				var response = client.DownloadString("Practice/PracticeInfo");

				result = JsonConvert.DeserializeObject<GetPracticeInfoResponse>(response);
				result.StatusCode = HttpStatusCode.OK;
			}
            // The timestamp and the response are both refreshed, so the next call within 60
            // seconds is served from memory.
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

            // The reference data service is called without the token, so the token is used only as
            // the cache key.
            var result = await _referenceDataService.GetUsersAndTeamsAsync();
            CachedUsersAndTeamsResponse[token] = result;
            return result;
        }

		/// <summary>
		/// Fetches combined patient data with a GET. Failures are mapped to a status code on the
		/// result rather than thrown, except for failures that are not WebExceptions.
		/// </summary>
		public GetCombinedPatientDataResult GetCombinedPatientInfo(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetCombinedPatientDataResult result = new GetCombinedPatientDataResult();

			using (var client = new WebClient())
			{
				try
				{
					// The headers are cleared first so only the bearer token and JSON Accept
					// header are sent.
					client.Headers.Clear();

					client.Headers.Add("Authorization", $"Bearer {token}");
					client.Headers.Add("Accept", "application/json");
					client.BaseAddress = url;

					string requestUrl = $"Patient/GetCombinedPatientInfo/{patientNumber}";

					string rawResponse = client.DownloadString(requestUrl);

					result = JsonConvert.DeserializeObject<GetCombinedPatientDataResult>(rawResponse);

					result.StatusCode = HttpStatusCode.OK;
				}
				catch (WebException ex)
				{
					var response = ex.Response;

					// A protocol error maps to Unauthorized unless the reply was 404, and a null
					// response also counts as not 404. For example, a 500 reply gives
					// Unauthorized, while a 404 reply skips this branch and gives NotFound below.
					if (ex.Status == WebExceptionStatus.ProtocolError && (response as HttpWebResponse)?.StatusCode != HttpStatusCode.NotFound)
					{
						result.StatusCode = HttpStatusCode.Unauthorized;
					}
					else if(response != null)
					{
						// This branch is reached by non-protocol failures that still carry a
						// response, or by a 404. A failure with no response that is not a protocol
						// error leaves StatusCode as the fresh result object holds it.
						var statusCode = ((HttpWebResponse)response).StatusCode;

						if (statusCode == HttpStatusCode.NotFound)
						{
							result.StatusCode = HttpStatusCode.NotFound;
						}
						else
						{
							result.StatusCode = HttpStatusCode.Forbidden;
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

						// Copies the PatientUpdate fields into the service's request shape,
						// renaming Email to EmailAddress, LastName to Surname and NhsNumber to
						// NHSNumber.
						var request = new AddPatientRequest();
						request.Gender = patient.Gender;
						request.EmailAddress = patient.Email;
						request.FirstName = patient.FirstName;
						request.Surname = patient.LastName;
						request.DateOfBirth = patient.DateOfBirth;
						request.MobileNumber = patient.MobileNumber;
						request.NHSNumber = patient.NhsNumber;
						request.ClinicalSystemId = patient.ClinicalSystemId;
						request.Title = patient.Title;

						var data = JsonConvert.SerializeObject(request);

						string response = client.UploadString("Patient/AddPatient", data);

						addPatientResult = (JsonConvert.DeserializeObject<AddPatientResult>(response));
						addPatientResult.StatusCode = HttpStatusCode.OK;
					}
				}
			}
			catch (WebException ex)
			{
				var errResponse = ex.Response;
				// The error body is read up front, when one exists, so that GetConnectErrorAsync
				// can parse it for the non-400 case.
				var err = errResponse != null ? new StreamReader(errResponse.GetResponseStream()).ReadToEnd() : null;
				var response = ex.Response;

				if (ex.Status == WebExceptionStatus.ProtocolError && response == null)
				{
					addPatientResult.StatusCode = HttpStatusCode.Unauthorized;
				}
				else if(response != null)
				{
					if (((HttpWebResponse)response).StatusCode == HttpStatusCode.BadRequest)
					{
						addPatientResult.StatusCode = HttpStatusCode.BadRequest;
					}
					else
					{
						// connectError is the Task returned by GetConnectErrorAsync. Reading
						// .Result blocks until it completes, and the ?. operator makes the message
						// null if no error could be parsed.
						var connectError = this.GetConnectErrorAsync(err);
						if (connectError != null)
						{
							// An exception thrown inside a catch block is not caught by the
							// sibling catch (Exception) below, so this WebException escapes
							// AddPatient.
							throw new WebException(connectError.Result?.Message, WebExceptionStatus.ProtocolError);
						}

                        addPatientResult.StatusCode = HttpStatusCode.InternalServerError;

                    }
				}
			}
			catch (Exception exception)
			{
				// Any other failure, such as a JSON parse error, is logged and swallowed. The
				// caller then gets addPatientResult with whatever StatusCode it had at that point.
				Logger.Error(exception, nameof(AddPatient), nameof(patient));
			}
			return addPatientResult;
		}

		/// <summary>
		/// Parses an error body into the first ConnectError it holds. Null content, malformed JSON,
		/// a null Errors list or an empty one (where First throws) all return null instead of
		/// throwing.
		/// </summary>
		public async Task<ConnectError> GetConnectErrorAsync(string content)
		{
			try
			{
				var patientSearchResponse = await GetDataFromContentAsync<ConnectErrorResponse>(content);
				return patientSearchResponse.Errors.First();
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Deserializes a string body, wrapping any failure in an Exception with the parse error as
		/// its inner exception. It has no await and completes synchronously. This is a different
		/// method from the HttpRepositoryBase version used in CreatePatientCareSummary.
		/// </summary>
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

		/// <summary>
		/// A synchronous patient lookup that puts the body into a clsPatient. It uses the same
		/// error-to-status mapping as GetCombinedPatientInfo, so a 500 becomes Unauthorized.
		/// </summary>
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

					result.Patient = JsonConvert.DeserializeObject<TordeNia.Widget.Patient.clsPatient>(rawResponse);

					result.StatusCode = HttpStatusCode.OK;
				}
			}
			catch (WebException ex)
			{
				var response = ex.Response;

				if (ex.Status == WebExceptionStatus.ProtocolError && (response as HttpWebResponse)?.StatusCode != HttpStatusCode.NotFound)
				{
					result.StatusCode = HttpStatusCode.Unauthorized;
				}
				else if(response != null)
				{
					var statusCode = ((HttpWebResponse)response).StatusCode;

					if (statusCode == HttpStatusCode.NotFound)
					{
						result.StatusCode = HttpStatusCode.NotFound;
					}
					else
					{
						result.StatusCode = HttpStatusCode.Forbidden;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds its own HttpClient rather than using GetHttpClient. The request URI is absolute
		/// (the base address directly followed by "Patient/..."), so BaseAddress does not affect
		/// it.
		/// </summary>
		public async Task<GetPatientV2Result> GetPatientInfoV2Async(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetPatientV2Result result = new GetPatientV2Result();
			using (var client = new HttpClient())
			{
				client.BaseAddress = new Uri(url);
				client.DefaultRequestHeaders.Accept.Clear();
				client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
				// Accept.Clear() runs before this header is added, so only application/json is
				// sent.
				client.DefaultRequestHeaders.Add("Accept", "application/json");

				var response = await client.GetAsync($"{url}Patient/GetPatientInfo/{patientNumber}");

				using (response)
				{
					// The service's status is passed through as is, and the body is parsed only
					// for 2xx replies. A transport failure throws HttpRequestException to the
					// caller instead of producing a status.
					result.StatusCode = response.StatusCode;

					if (response.IsSuccessStatusCode)
					{
						// .Result waits synchronously for the body inside the async method.
						var rawResponse = response.Content.ReadAsStringAsync().Result;

						result.Patient = JsonConvert.DeserializeObject<TordeNia.Widget.Patient.clsPatientV2>(rawResponse);
					}
					else
						result.StatusCode = response.StatusCode;

				}
			}

			
			return result;
		}
		/// <summary>
		/// A blocking version of GetPatientInfoV2Async built on WebClient. It starts from
		/// InternalServerError and replaces it with OK or the mapped failure status.
		/// </summary>
		public GetPatientV2Result GetPatientInfoV2Synch(string token, string patientNumber)
		{
			string url = _endPoints.ToString();

			GetPatientV2Result result = new GetPatientV2Result();
			result.StatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise

			try
			{
				using (var client = new System.Net.WebClient())
				{
					client.BaseAddress = url;
					client.Headers.Add("Authorization", $"Bearer {token}");

					var rawResponse = client.DownloadString($"Patient/GetPatientInfo/{patientNumber}");

					result.Patient = JsonConvert.DeserializeObject<clsPatientV2>(rawResponse);
					result.StatusCode = HttpStatusCode.OK;
				}
			}
			catch (System.Net.WebException ex)
			{
				// A protocol error without a response gives Unauthorized. Otherwise the reply's
				// own status is used, or InternalServerError when there is no HTTP response, as
				// with a timeout.
				if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response == null)
				{
					result.StatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.StatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			return result;
		}

		/// <summary>
		/// This method is marked async but never awaits. It runs the blocking download on the
		/// caller's thread and returns a task that has already completed.
		/// </summary>
		public async Task<GetPatientCommunicationDetailsResult> GetPatientCommunicationChannelsAsync(string token, string patientNumber)
		{
			var url = _endPoints.ToString();

			var result = new GetPatientCommunicationDetailsResult();
			result.StatusCode = HttpStatusCode.InternalServerError; // Until we hear otherwise

			using (var client = new System.Net.WebClient())
			{
				try
				{

					client.BaseAddress = url;
					client.Headers.Add("Authorization", $"Bearer {token}");

					var rawResponse = client.DownloadString($"Patient/GetCommunicationDetails/{patientNumber}");

					result.PatientCommunicationDetails = JsonConvert.DeserializeObject<PatientCommunicationDetails>(rawResponse);

					result.StatusCode = HttpStatusCode.OK;
				}

				catch (WebException ex)
				{
					if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response == null) // HTTP error without a response
					{
						result.StatusCode = HttpStatusCode.Unauthorized;
					}
					else
					{
						var httpResponse = ex.Response as HttpWebResponse;
						result.StatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Posts the patient id to the CareSummary endpoint through the base PostAsync and
		/// deserializes the reply. On success, StatusCode is whatever the deserialized body holds.
		/// </summary>
		public async Task<CreatePatientCareSummaryResponse> CreatePatientCareSummary(string patientId)
		{
			CreatePatientCareSummaryResponse result = new CreatePatientCareSummaryResponse();
			try
			{
				var request = new CreatePatientCareSummaryRequest();
				request.PatientId = patientId;
			
				var content = await PostAsync<CreatePatientCareSummaryRequest>($"{_endPoints}CareSummary", request);

				result = await HttpRepositoryBase.GetDataFromContentAsync<CreatePatientCareSummaryResponse>(content);
			}
			catch (WebException ex)
			{
				if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response == null)
				{
					result.StatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.StatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			catch (System.Exception e)
			{
				// Any failure that is not a WebException, including parse errors, makes the method
				// return null, so callers must handle both null and a result with a status.
				return null;
			}

			return result;
		}

		/// <summary>
		/// Posts the request id and streams the returned body into fileName. On success the result
		/// is returned with no status set by this method.
		/// </summary>
		public async Task<RetrievePatientCareSummaryResponse> RetrievePatientCareSummary(string requestId, string fileName)
		{
			RetrievePatientCareSummaryResponse result = new RetrievePatientCareSummaryResponse();

			try
			{
				var request = new RetrievePatientCareSummaryRequest();
				request.RequestId = requestId;

				var content = await PostAsync<RetrievePatientCareSummaryRequest>($"{_endPoints}CareSummary/Download", request);

				Stream stream = await content.ReadAsStreamAsync();

				// FileMode.Create creates the file or overwrites an existing one, and the final
				// true turns on asynchronous file I/O with a 4096-byte buffer.
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
				{
					await stream.CopyToAsync(fs);
				}

				stream.Close();
			}
			catch (WebException ex)
			{
				if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response == null)
				{
					result.StatusCode = HttpStatusCode.Unauthorized;
				}
				else
				{
					var httpResponse = ex.Response as HttpWebResponse;
					result.StatusCode = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError;
				}
			}
			catch (System.Exception e)
			{

				// File I/O errors also end up here, giving the caller null with no detail.
				return null;
			}

			return result;
		}

		public async Task<SMSSettings> GetSMSSettingsAsync(string token)
		{
			// This goes through the practice info cache, so repeat calls within 60 seconds make no
			// request. Because the method is async, a failure in GetPracticeInfo surfaces through
			// the returned task.
			return GetPracticeInfo(token).SmsSettings;
		}

		public async Task<EmailSettings> GetEmailSettingsAsync(string token)
		{
			return GetPracticeInfo(token).EmailSettings;
		}

		/// <summary>How often the triage in-tray is checked: the practice's in-tray polling setting.</summary>
		public double GetTriageInboxRefreshIntervalMinutes(ILoggedInTokenProvider tokenProvider)
		{
			// Converts the practice's polling seconds to minutes, for example 90 / 60.0 = 1.5. It
			// uses the token from the provider passed in, which sets the cache key.
			return GetPracticeInfo(tokenProvider.LoggedInToken).GlobalSystemSettings.InboxPollingSeconds / 60.0;
		}

		/// <summary>
		/// Returns a new HttpClient with a 60-second timeout that accepts JSON. The caller owns it
		/// and must dispose it.
		/// </summary>
		private HttpClient GetNewSystemHealthCheckClient()
		{
			var client = new HttpClient();

			client.Timeout = TimeSpan.FromSeconds(60);
			client.BaseAddress = new Uri(_endPoints.ToString());
			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			return client;
		}

		public async Task SaveUpdateVersionAvailableAsync(string version)
		{
			// Posts an anonymous object whose single property is named version. The reply is not
			// examined.
			await PostAsync($"{_endPoints}Practice/UpdateVersionAvailable", new { version });
		}

		public VersionCheckResponse VersionCheck2(string buddyRequest, string version)
		{
			var url = _endPoints.ToString();

			VersionCheckResponse response = new VersionCheckResponse();
			response.StatusCode = HttpStatusCode.BadRequest; // Until we hear otherwise

			try
			{
				using (var client = new System.Net.WebClient())
				{
					client.BaseAddress = url;
					// This call authenticates with the BuddyRequest header instead of a bearer
					// token.
					client.Headers.Add("BuddyRequest", buddyRequest);

					var message = client.DownloadString($"Mobile/VersionCheck2/{version}");

					response = JsonConvert.DeserializeObject<VersionCheckResponse>(message);
					response.StatusCode = HttpStatusCode.OK;
				}
			}
			catch (System.Net.WebException ex)
			{
				Logger.Error(ex, ex.Message, nameof(VersionCheck2));
				// Every protocol error is logged and then reported as Forbidden, whatever status
				// the server actually sent. Other WebExceptions become InternalServerError, and
				// JSON errors are not caught here.
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					response.StatusCode = HttpStatusCode.Forbidden;
				}
				else
				{
					response.StatusCode = HttpStatusCode.InternalServerError;
				}
			}
			return response;
		}
	}
}
