/*
 * Builds a new HttpClient on every call, set up with an optional base address, a single Accept
 * media type and caller-supplied default headers, so callers receive a client that is ready to
 * send requests.
 */
using TordeNia.Widget.Common.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TordeNia.Widget.DataAccess.Http
{
    public class BuddyHttpClientFactory : IBuddyHttpClientFactory
    {
        private readonly IBuddyLogger _logger;
        public BuddyHttpClientFactory(IBuddyLoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLoggerFor<BuddyHttpClientFactory>();
        }
        public HttpClient Get(string baseUri, MediaTypeWithQualityHeaderValue acceptedContent, Dictionary<string, string> headers)
        {
            var client = new HttpClient();

            // A null or empty baseUri leaves BaseAddress unset, so requests sent through this
            // client need absolute URIs.
            if (!string.IsNullOrEmpty(baseUri))
                client.BaseAddress = new Uri(baseUri);

            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(acceptedContent);

            // A null headers dictionary is treated as empty, and Add throws for names HttpClient
            // rejects as request headers.
            foreach (var header in headers ?? new Dictionary<string, string>())
                client.DefaultRequestHeaders.Add(header.Key, header.Value);

            return client;
        }
    }
}
