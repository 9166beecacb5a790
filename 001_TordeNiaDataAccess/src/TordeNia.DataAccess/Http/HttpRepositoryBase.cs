/*
 * Base class for repositories that call an HTTP API, wrapping GET, POST, PUT and DELETE in shared
 * client handling, JSON (de)serialisation and uniform error logging. Every request method takes
 * its client from GetHttpClient, which caches one client per logged-in token and builds a fresh
 * one, with base URL and default headers, once the token changes. Failures are logged as base
 * address plus endpoint and rethrown as an Exception whose message is that URI. Before failing,
 * most methods try to parse a non-success body as a ConnectError. Subclasses must supply Logger
 * and may override BaseUrl, DefaultRequestHeaders and the one-argument CreateHttpContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.DataAccess.Data;
using TordeNia.DataAccess.Http;
using TordeNia.Widget.Common.Logging;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;

namespace TordeNia.Widget.DataAccess.Http
{
    public abstract class HttpRepositoryBase
    {
        /// <summary>
        /// Retries exactly once when the response is non-success or an HttpRequestException is
        /// thrown, waiting 2^retryAttempt seconds, so 2^1 = 2 seconds before the second and last
        /// attempt. If that attempt also returns a failure status, the policy hands back that
        /// response, and the caller's EnsureSuccessStatusCode turns it into an exception.
        /// </summary>
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy = Policy.HandleResult<HttpResponseMessage>(r =>
                !r.IsSuccessStatusCode).Or<HttpRequestException>().WaitAndRetryAsync(1, retryAttempt =>
        {
            return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
        });
        
        /// <summary>
        /// Guards reads and replacement of _clientWarehouse, so concurrent callers see one
        /// consistent client/token pair instead of racing to build several.
        /// </summary>
        private readonly object _clientWarehouseLock = new object();
        
        private readonly IBuddyHttpClientFactory _clientFactory;
        
        /// <summary>
        /// The cached client together with the token it was created for; GetHttpClient compares
        /// that token with the provider's current one to decide whether the client is still usable.
        /// </summary>
        private HttpClientWarehouse _clientWarehouse;
        
        protected ILoggedInTokenProvider TokenProvider { get; }
        
        protected IEndPoints EndPoints { get;}

        protected HttpRepositoryBase(ILoggedInTokenProvider tokenProvider, 
                                     IEndPoints endPoints,
                                     IBuddyHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
            TokenProvider = tokenProvider;
            EndPoints = endPoints;
        }

        
        /// <summary>
        /// Used by every catch block to record the failing request URI before rethrowing.
        /// </summary>
        protected abstract IBuddyLogger Logger { get; }

        /// <summary>
        /// Non-success responses are not inspected for a ConnectError here; EnsureSuccessStatusCode
        /// throws and the generic catch wraps the result.
        /// </summary>
        protected async Task<HttpContent> GetAsync(string endPoint, 
                                                   Dictionary<string, string> queryParams = null, 
                                                   bool retryOnFail = false)
        {
            HttpClient httpClient = GetHttpClient();
            
            try
            {
                // With no parameters GetQueryString returns an empty string, so the endpoint is
                // used unchanged.
                var uri = endPoint + GetQueryString(queryParams);
                
                HttpResponseMessage response;
                if (retryOnFail)
                {
                    response = await MakeRetryableNetworkRequestAsync(httpClient, uri);
                }
                else
                {
                    response = await httpClient.GetAsync(uri);
                }

                response.EnsureSuccessStatusCode();
                return response.Content;
            }
            catch (Exception e)
            {
                // The logged and rethrown URI is the base address plus the bare endpoint; the
                // query string is not included.
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(e, requestUri);
                throw new Exception(requestUri, e);
            }
        }

        /// <summary>
        /// Like GetAsync, but a failed response whose body parses as a ConnectError escapes as a
        /// ConnectException carrying the status code, so callers can react to the API's own error
        /// rather than a wrapped one.
        /// </summary>
        protected async Task<HttpContent> GetAsyncAsConnectException(string endPoint, 
                                                                     Dictionary<string, string> queryParams = null,
                                                                     bool retryOnFail = false)
        {
            HttpClient httpClient = GetHttpClient();
            
            try
            {
                var uri = endPoint + GetQueryString(queryParams);
                
                HttpResponseMessage httpResponseMessage;
                if (retryOnFail)
                {
                    httpResponseMessage = await MakeRetryableNetworkRequestAsync(httpClient, uri);
                }
                else
                {
                    httpResponseMessage = await httpClient.GetAsync(uri);
                }

                //check connect error
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var connectError = await GetConnectErrorAsync(httpResponseMessage);
                    if (connectError != null)
                    {
                        throw new ConnectException(connectError, httpResponseMessage.StatusCode);
                    }

                    // Reached only when the body held no parseable error; this throws
                    // HttpRequestException, which the generic catch wraps.
                    httpResponseMessage.EnsureSuccessStatusCode();
                }

                return httpResponseMessage.Content;
            }
            catch (ConnectException)
            {
                // This catch must precede the generic one so the ConnectException leaves unwrapped
                // and unlogged; otherwise it would become a plain Exception.
                throw;
            }
            catch (Exception e)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(e, requestUri);
                throw new Exception(requestUri, e);
            }
        }

        /// <summary>
        /// Sends a GET through _retryPolicy, so a request can be made up to twice; it returns the
        /// last response even when that response is a failure.
        /// </summary>
        public async Task<HttpResponseMessage> MakeRetryableNetworkRequestAsync(HttpClient client, string requestUri)
        {
            return await _retryPolicy.ExecuteAsync(async () =>
            {
                var response = await client.GetAsync(requestUri);
                return response;
            });
        }

        protected virtual HttpContent CreateHttpContent(string content)
        {
            return new StringContent(content);
        }

        protected HttpContent CreateHttpContent(string content, Encoding encoding, string mediaType)
        {
            return new StringContent(content, encoding, mediaType);
        }

        /// <summary>
        /// Joins the pairs in dictionary enumeration order, with "?" before the first and "&amp;"
        /// before the rest, e.g. {a:1, b:2} gives "?a=1&amp;b=2"; keys and values are inserted
        /// exactly as given.
        /// </summary>
        private string GetQueryString(Dictionary<string, string> queryParams)
        {
            if (queryParams == null || queryParams.Count == 0)
            {
                return string.Empty;
            }

            var strPrefix = "?";
            StringBuilder queryStringBuilder = new StringBuilder();
            foreach (var queryParam in queryParams)
            {
                queryStringBuilder.Append($"{strPrefix}{queryParam.Key}={queryParam.Value}");
                strPrefix = "&";
            }

            return queryStringBuilder.ToString();
        }

        /// <summary>
        /// A ConnectError in the response is rethrown as UpdateDataException with the HTTP status
        /// code, unlike PUT and DELETE, which wrap it in a plain Exception. Every other failure
        /// becomes an Exception named by the request URI.
        /// </summary>
        protected async Task<HttpContent> PostAsync(string endPoint, HttpContent content)
        {
            HttpClient httpClient = GetHttpClient();
            try
            {
                HttpResponseMessage responseMessage = await httpClient.PostAsync(endPoint, content);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var connectError = await GetConnectErrorAsync(responseMessage);
                    if (connectError != null)
                    {
                        throw new ConnectException(connectError, responseMessage.StatusCode);
                    }
                }

                // Still needed after the ConnectError check, because a failure body without a
                // parseable error falls through to here.
                responseMessage.EnsureSuccessStatusCode();
                return responseMessage.Content;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(invalidOperationException, requestUri);
                throw new Exception(requestUri, invalidOperationException);
            }
            catch (HttpRequestException httpException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(httpException, requestUri);
                throw new Exception(requestUri, httpException);
            }
            catch (ConnectException connectException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(connectException, requestUri);
                throw new UpdateDataException(requestUri, connectException, connectException.StatusCode);
            }
            catch (Exception exception)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(exception, requestUri);
                throw new Exception(requestUri, exception);
            }
        }

        /// <summary>
        /// Same flow as the POST overload, except that a ConnectException is wrapped in a plain
        /// Exception, so the status code is reachable only through InnerException.
        /// </summary>
        protected async Task<HttpContent> PutAsync(string endPoint, HttpContent content)
        {
            HttpClient httpClient = GetHttpClient();
            try
            {
                HttpResponseMessage responseMessage = await httpClient.PutAsync(endPoint, content);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var connectError = await GetConnectErrorAsync(responseMessage);
                    if (connectError != null)
                    {
                        throw new ConnectException(connectError, responseMessage.StatusCode);
                    }
                }

                responseMessage.EnsureSuccessStatusCode();
                return responseMessage.Content;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(invalidOperationException, requestUri);
                throw new Exception(requestUri, invalidOperationException);
            }
            catch (HttpRequestException httpException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(httpException, requestUri);
                throw new Exception(requestUri, httpException);
            }
            catch (ConnectException connectException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(connectException, requestUri);
                throw new Exception(requestUri, connectException);
            }
            catch (Exception exception)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(exception, requestUri);
                throw new Exception(requestUri, exception);
            }
        }
        
        protected async Task<HttpContent> DeleteAsync(string endPoint, HttpContent content)
        {
            HttpClient httpClient = GetHttpClient();
            try
            {
                // Built as an HttpRequestMessage because HttpClient.DeleteAsync has no overload
                // that accepts a request body.
                var requestMessage = new HttpRequestMessage(HttpMethod.Delete, endPoint) { Content = content };
                HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var connectError = await GetConnectErrorAsync(responseMessage);
                    if (connectError != null)
                    {
                        throw new ConnectException(connectError, responseMessage.StatusCode);
                    }
                }

                responseMessage.EnsureSuccessStatusCode();
                return responseMessage.Content;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(invalidOperationException, requestUri);
                throw new Exception(requestUri, invalidOperationException);
            }
            catch (HttpRequestException httpException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(httpException, requestUri);
                throw new Exception(requestUri, httpException);
            }
            catch (ConnectException connectException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(connectException, requestUri);
                throw new Exception(requestUri, connectException);
            }
            catch (Exception exception)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(exception, requestUri);
                throw new Exception(requestUri, exception);
            }
        }

        /// <summary>
        /// Goes through the virtual CreateHttpContent, so a subclass override decides the encoding
        /// and media type of raw string bodies.
        /// </summary>
        protected async Task<HttpContent> PostAsync(string endPoint, string jsonBody)
        {
            return await PostAsync(endPoint, CreateHttpContent(jsonBody));
        }
        
        /// <summary>
        /// Serialises the request with Json.NET and sends it as UTF-8 "application/json".
        /// </summary>
        protected async Task<HttpContent> PostAsync<TRequest>(string endPoint, TRequest request)
        {
            return await PostAsync(
                endPoint, 
                CreateHttpContent(JsonConvert.SerializeObject(request), 
                    Encoding.UTF8, 
                    "application/json"));
        }
        
        protected async Task<HttpContent> DeleteAsync<TRequest>(string endPoint, TRequest request)
        {
            return await DeleteAsync(
                endPoint, 
                CreateHttpContent(JsonConvert.SerializeObject(request), 
                    Encoding.UTF8, 
                    "application/json"));
        }

        protected async Task<HttpContent> PostAsync(string endPoint, MultipartFormDataContent body)
        {
            // Assigning to an HttpContent variable makes the call resolve to the HttpContent
            // overload; passing body directly would match this method again and recurse.
            HttpContent content = body;
            return await PostAsync(endPoint, content);
        }

        /// <summary>
        /// A null body is sent as empty content. This overload does not parse a ConnectError, so
        /// any non-success status surfaces as a wrapped HttpRequestException.
        /// </summary>
        protected async Task<HttpContent> PutAsync(string endPoint, string jsonBody = null)
        {
            HttpClient httpClient = GetHttpClient();
            try
            {
                HttpContent content = CreateHttpContent(jsonBody ?? string.Empty);
                HttpResponseMessage responseMessage = await httpClient.PutAsync(endPoint, content);

                responseMessage.EnsureSuccessStatusCode();
                return responseMessage.Content;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(invalidOperationException, requestUri);
                throw new Exception(requestUri, invalidOperationException);
            }
            catch (HttpRequestException httpException)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(httpException, requestUri);
                throw new Exception(requestUri, httpException);
            }
            catch (Exception exception)
            {
                var requestUri = $"{httpClient?.BaseAddress}{endPoint}";
                Logger.Error(exception, requestUri);
                throw new Exception(requestUri, exception);
            }
        }
        
        protected async Task<HttpContent> PutAsync<TRequest>(string endPoint, TRequest request)
        {
            return await PutAsync(
                endPoint, 
                CreateHttpContent(JsonConvert.SerializeObject(request), 
                    Encoding.UTF8, 
                    "application/json"));
        }

        /// <summary>
        /// Reuses the cached client while the provider's token equals the stored one. After a token
        /// change, e.g. from A to B, the next call builds a client whose headers carry B and stores
        /// it with B.
        /// </summary>
        protected HttpClient GetHttpClient()
        {
            lock (_clientWarehouseLock)
            {
                if (_clientWarehouse != null && Equals(_clientWarehouse.LoggedInToken, TokenProvider.LoggedInToken))
                {
                    return _clientWarehouse.Client;
                }

                _clientWarehouse = new HttpClientWarehouse(GetNewDefaultHttpClient(), TokenProvider.LoggedInToken);
                return _clientWarehouse.Client;
            }
        }

        protected virtual string BaseUrl => EndPoints.ConnectHost;

        /// <summary>
        /// A new dictionary is built on each access and reads the token at that moment; it only
        /// matters when a client is created, since existing clients keep the headers they were
        /// built with.
        /// </summary>
        protected virtual Dictionary<string, string> DefaultRequestHeaders => new Dictionary<string, string>
        {
            { EndPoints.ApiKeyHeaderKey, EndPoints.AwsApiKey },
            { EndPoints.TokenHeaderKey, TokenProvider.LoggedInToken }
        };

        private HttpClient GetNewDefaultHttpClient()
        {
            return GetNewHttpClient(BaseUrl);
        }

        protected HttpClient GetNewHttpClient(string hostname)
        {
            return _clientFactory.Get(hostname, EndPoints.AwsAcceptedContent, DefaultRequestHeaders);
        }

        /// <summary>
        /// Passes an empty hostname to the factory rather than BaseUrl, leaving the base address to
        /// whatever the factory does with it.
        /// </summary>
        protected HttpClient GetNewHttpClient()
        {
            return this._clientFactory.Get(string.Empty, this.EndPoints.AwsAcceptedContent, this.DefaultRequestHeaders);
        }

        /// <summary>
        /// Any read or deserialisation error is rethrown as "Serialisation issue."; a JSON body of
        /// "null" yields the default value without throwing.
        /// </summary>
        protected static async Task<T> GetDataFromContentAsync<T>(HttpContent content)
        {
            try
            {
                var json = await content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                throw new Exception("Serialisation issue.", e);
            }
        }

        /// <summary>
        /// Returns the first error in the body, or null when the body cannot be read or parsed, is
        /// null, or has a null or empty Errors list (First then throws, and the catch absorbs it).
        /// </summary>
        public async Task<ConnectError> GetConnectErrorAsync(HttpResponseMessage httpResponseMessage)
        {
            try
            {
                var response = await GetDataFromContentAsync<ConnectErrorResponse>(httpResponseMessage.Content);
                return response.Errors.First();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports success as a bool and never throws for request failures. A non-success status
        /// just returns false, while exceptions are logged and also give false.
        /// </summary>
        public async Task<bool> DeleteAsync(string endpoint)
        {
            // Assigned inside the try so that a failure in GetHttpClient itself is caught; the log
            // then shows only the endpoint after "Request: ".
            HttpClient httpClient = null;
            try
            {
                httpClient = GetHttpClient();
                var responseMessage = await httpClient.DeleteAsync(endpoint);
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Request: {httpClient?.BaseAddress + endpoint}");
            }

            return false;
        }
    }
}
