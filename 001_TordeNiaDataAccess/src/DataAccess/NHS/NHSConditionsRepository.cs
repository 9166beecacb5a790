/*
 * Searches a remote conditions API by name, caching one downloaded list per first character of the
 * search text. SearchConditions first checks that a host and API key are configured. On a cache
 * miss it downloads and deserializes the list for that character, then filters it by
 * case-insensitive substring match. A WebException becomes a status code on the returned
 * SearchResponse rather than being thrown, while missing configuration throws. The cache lives as
 * long as the repository instance, and nothing in this class removes entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using TordeNia.Widget.DataAccess;

namespace TordeNia.DataAccess.NHS
{
    public class NHSConditionsRepository: INHSConditionsRepository
    {
        private readonly IEndPoints _endPoints;
        /// <summary>
        /// Keyed by the first character exactly as typed, so "a" and "A" are separate entries and
        /// separate downloads.
        /// </summary>
        private Dictionary<string, Conditions> _cachedData;
        public NHSConditionsRepository(IEndPoints endPoints)
        {
            _endPoints = endPoints;
            _cachedData = new Dictionary<string, Conditions>();
        }

        public async Task<SearchResponse> SearchConditions(string searchText)
        {
            var response = new SearchResponse();

            var orgCode = _endPoints.NHSApiHost;
            var accessToken = _endPoints.NHSContentApiKey;

            // Both configuration checks run before the try block, so missing settings throw to the
            // caller instead of becoming a status code.
            if (string.IsNullOrWhiteSpace(orgCode))
            {
                throw new NHSConditionsSearchException("Missing OrgCode: EndPoints.config:OrgCodeNHSApikey");
            }

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new NHSConditionsSearchException("Missing AccessToken: EndPoints.config:AccessTokenNHSApikey");
            }

            try
            {
                // Empty text returns 400 with an empty list. This check must come before
                // GetCategory, which would throw on an empty string.
                if (string.IsNullOrEmpty(searchText))
                {
                    response.Conditions = new List<Condition>();
                    response.StatusCode = HttpStatusCode.BadRequest;
                    return response;
                }

                // Example: searching "asthma" uses the key "a". The first such call downloads the
                // results of q=a, and later searches starting with "a" reuse that list.
                if (!_cachedData.ContainsKey(GetCategory(searchText)))
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers.Clear();
                        client.Headers.Add("Content-Type", "application/xml");
                        client.Headers.Add("apikey", accessToken);
                        client.BaseAddress = orgCode;
                        // Only the first character is sent, so the service returns a broad list
                        // that is narrowed locally below.
                        string url = $"{orgCode}/search/conditions?q={GetCategory(searchText)}";

                        string jsonString = client.DownloadString(url);

                        // Re-checks the key before adding, because Dictionary.Add throws on a
                        // duplicate key while the indexer overwrites.
                        if (_cachedData.ContainsKey(GetCategory(searchText)))
                            _cachedData[GetCategory(searchText)] = JsonConvert.DeserializeObject<Conditions>(jsonString);
                        else
                            _cachedData.Add(GetCategory(searchText), JsonConvert.DeserializeObject<Conditions>(jsonString));
                    }
                }

                Conditions conditions = null;
                _cachedData?.TryGetValue(GetCategory(searchText), out conditions);

                // A cached entry that deserialized to null ends up in the 500 branch.
                if (conditions != null)
                {
                    // Both sides are upper-cased, so "asth" matches "Asthma".
                    var filteredConditions = conditions.ConditionsList.Where(s => s.Name.ToUpper().Contains(searchText.ToUpper()));
                    response.Conditions = filteredConditions.ToList();
                    response.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    response.Conditions = new List<Condition>();
                    response.StatusCode = HttpStatusCode.InternalServerError;
                }
            }
            catch (WebException ex)
            {
                var exResponse = ex.Response;

                // A timeout carries no HTTP response, so it maps to 408. Errors with a response
                // keep the server's status, and those without one become 500.
                if (ex.Status == WebExceptionStatus.Timeout)
                    response.StatusCode = HttpStatusCode.RequestTimeout;
                else if (exResponse != null)
                {
                    // Each branch copies the server's code unchanged, so the net result is the
                    // same as the final else.
                    if (((HttpWebResponse)exResponse).StatusCode == HttpStatusCode.Forbidden)
                        response.StatusCode = HttpStatusCode.Forbidden;
                    else if (((HttpWebResponse)exResponse).StatusCode == HttpStatusCode.BadRequest)
                        response.StatusCode = HttpStatusCode.BadRequest;
                    else if (((HttpWebResponse)exResponse).StatusCode == HttpStatusCode.NotFound)
                        response.StatusCode = HttpStatusCode.NotFound;
                    else if ((int)((HttpWebResponse)exResponse).StatusCode == 429)
                        response.StatusCode = (HttpStatusCode)429;
                    else if (((HttpWebResponse)exResponse).StatusCode == HttpStatusCode.ServiceUnavailable)
                        response.StatusCode = HttpStatusCode.ServiceUnavailable;
                    else
                        response.StatusCode = ((HttpWebResponse)exResponse).StatusCode;
                }
                else
                {
                    response.StatusCode = HttpStatusCode.InternalServerError;
                }
            }

            return response;
        }

        private string GetCategory(string searchText)
        {
            // Takes the first character only, so callers must pass non-empty text;
            // SearchConditions ensures this.
            return searchText.Substring(0, 1);
        }
    }
}
