/*
 * Carries the fields of a token request keyed by guid; Json.NET writes installationContext as
 * installation_context and the other properties under their own names.
 */
using Newtonsoft.Json;


namespace TordeNia.DataAccess.Authentication
{
    public class GetAuthenticationTokenByGuidRequest
    {
        public GetAuthenticationTokenByGuidRequest()
        {
        }

        public string guid { get; set; }
        public string extended { get; set; }
        public string version { get; set; }

        [JsonProperty("installation_context")]
        public string installationContext { get; set; }
    }
}
