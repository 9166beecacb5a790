/*
 * Holds an HttpClient together with the logged-in token so both are passed around as one read-only
 * pair.
 */
using System.Net.Http;

namespace TordeNia.Widget.DataAccess.Http
{
    class HttpClientWarehouse
    {
        internal HttpClient Client { get; }
        internal string LoggedInToken { get; }

        public HttpClientWarehouse(HttpClient client, string loggedInToken)
        {
            Client = client;
            LoggedInToken = loggedInToken;
        }
    }
}
