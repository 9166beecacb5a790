/*
 * Exposes the video service endpoints as typed async calls built on HttpRepositoryBase. Each
 * method takes its URL from EndPoints, sends it through the base PostAsync or GetAsync, and
 * deserializes the reply with GetDataFromContentAsync. Request headers carry a bearer token read
 * from the token provider. Only session creation translates failures: when the innermost exception
 * is a ConnectException whose message holds 174, 305 or 309, it is rethrown with readable text and
 * that number. The file also declares the response model for shortened message text.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.Video
{
    public class VideoRepository : HttpRepositoryBase, IVideoRepository
    {
        /// <summary>
        /// Code given to any connect error whose message holds none of the three recognised
        /// numbers.
        /// </summary>
        private const int ERROR_API_ERROR = 500;

        public VideoRepository(
            ILoggedInTokenProvider tokenProvider,
            IEndPoints endPoints,
            IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory) : base(tokenProvider, endPoints, clientFactory)
        {
            this.Logger = loggerFactory.GetLoggerFor<VideoRepository>();
        }

        protected override IBuddyLogger Logger { get; }

        public async Task<CreateVideoSessionReponse> CreateVideoSessionAsync(CreateVideoSessionRequest request)
        {
            try
            {
                var endPoint = this.EndPoints.CreateVideoSession;

                HttpContent httpContent = CreateHttpContent(JsonConvert.SerializeObject(request));

                var responseEntity = await this.PostAsync(endPoint, httpContent);

                var result = await GetDataFromContentAsync<CreateVideoSessionReponse>(responseEntity);

                return result;
            }
            catch (UpdateDataException ex)
            {
                // GetBaseException walks to the innermost exception; if that is not a
                // ConnectException the cast yields null and the original exception is rethrown
                // unchanged below.
                var connectException = ex.GetBaseException() as TordeNia.DataAccess.Http.ConnectException;

                if (connectException != null)
                {
                    if (VideoRepository.TryGetError(connectException, out string error))
                    {
                        // The new exception keeps ex as its inner exception, so the original
                        // detail stays available beside the readable text and code.
                        throw new UpdateDataException(error, VideoRepository.TryGetErrorCode(connectException), ex);
                    }
                }
                // A bare throw keeps the original stack trace for unrecognised errors.
                throw;
            }
        }

        public async Task<TordeNia.DataAccess.Video.CreateInstantVideoSessionReponse> CreateInstantVideoSessionAsync()
        {
            var endPoint = this.EndPoints.CreateInstantVideoSession;

            // The instant session needs no request body, so an empty StringContent is posted;
            // because it is built directly, it does not get the JSON media type that
            // CreateHttpContent sets.
            StringContent httpContent = new StringContent(string.Empty);

            var responseEntity = await this.PostAsync(endPoint, httpContent);

            var result = await GetDataFromContentAsync<TordeNia.DataAccess.Video.CreateInstantVideoSessionReponse>(responseEntity);

            return result;
        }

        public async Task<GetVideoInviteTemplateResponse> GetVideoInviteTemplateAsync()
        {
            var endPoint = this.EndPoints.GetVideoInviteTemplate;

            var responseEntity = await this.GetAsync(endPoint, null, true);

            var result = await GetDataFromContentAsync<GetVideoInviteTemplateResponse>(responseEntity);

            return result;
        }

        protected override HttpContent CreateHttpContent(string content)
        {
            return new StringContent(content, System.Text.Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The dictionary is built anew on each read, so the token is fetched at that moment and a
        /// changed login token is picked up by the next request.
        /// </summary>
        protected override Dictionary<string, string> DefaultRequestHeaders
        {
            get
            {
                var headers = new Dictionary<string, string>();

                headers.Add("Authorization", $"Bearer {this.TokenProvider.LoggedInToken}");

                return headers;
            }
        }

        private static bool TryGetError(TordeNia.DataAccess.Http.ConnectException connectException, out string error)
        {
            string errorMessage = connectException.ErrorMessage;

            // Checks run in order and match substrings, so the first number found wins; a message
            // holding both 305 and 309 yields the consultant text.
            if (errorMessage.Contains("174"))
            {
                error = "Unable to find a matching patient account or the invitation code is invalid.";
            }
            else if (errorMessage.Contains("305"))
            {
                error = "No allocated consultant.";
            }
            else if (errorMessage.Contains("309"))
            {
                error = "No slot availability.";
            }
            else
            {
                error = null;
            }

            return error != null;
        }

        private static int TryGetErrorCode(TordeNia.DataAccess.Http.ConnectException connectException)
        {
            int errorCode = 0;

            var errorMessage = connectException.ErrorMessage;

            if (errorMessage.Contains("174") || errorMessage.Contains("305") || errorMessage.Contains("309"))
            {
                // Uses the same precedence as TryGetError, so code and text agree: a message
                // "Error 309" fails the first two checks and gives 309.
                errorCode = errorMessage.Contains("174") ? 174 : errorMessage.Contains("305") ? 305 : 309;
            }
            else
            {
                errorCode = VideoRepository.ERROR_API_ERROR;
            }

            return errorCode;
        }
    }


}

namespace TordeNia.Widget.DataAccess.Messaging
{
	/// <summary>
	/// Reply to a message improvement request, carrying the submitted text back beside its
	/// shortened version.
	/// </summary>
	public class ImproveMessageWithAIResponse
	{
		public ImproveMessageWithAIResponse(){
        }
        
        /// <summary>
        /// Gets or Sets OriginalMessage
        /// </summary>
        [JsonProperty("originalMessage")]
        public string OriginalMessage { get; set; }

        /// <summary>
        /// Gets or Sets ShortenedMessage
        /// </summary>
        [JsonProperty("shortenedMessage")]
        public string ShortenedMessage { get; set; }
    }
}
