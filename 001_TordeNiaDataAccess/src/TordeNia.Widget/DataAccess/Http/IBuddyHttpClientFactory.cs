/*
 * Builds an HttpClient for one base URI, one accepted media type and a set of extra request
 * headers given as name-value pairs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TordeNia.Widget.DataAccess.Http
{
    public interface IBuddyHttpClientFactory
    {
        HttpClient Get(
            string baseUri,
            MediaTypeWithQualityHeaderValue acceptedContent,
            Dictionary<string, string> headers);
    }
}
