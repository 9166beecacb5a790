/*
 * Data shapes for requesting an authentication token and reading the reply; Newtonsoft.Json sends
 * installationContext as installation_context, while the other properties keep their own names.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Authentication
{
    public class CreateAuthenticationTokenRequest
    {
        public string username { get; set; }
        public string password { get; set; }
        public string version { get; set; }
        
        [JsonProperty("installation_context")]
        public string installationContext { get; set; }
    }

    public class CreateAuthenticationTokenResponse
    {
        public string Token { get; set; }
        public string Guid { get; set; }
        public string UserLevel { get; set; }
    }
}
