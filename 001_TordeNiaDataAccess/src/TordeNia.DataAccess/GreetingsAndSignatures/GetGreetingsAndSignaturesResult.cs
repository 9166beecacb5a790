/*
 * Carries the greetings and signatures lists, each bound to its lowercase JSON key, together with
 * an error message and an HTTP status code.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public class GetGreetingsAndSignaturesResult
    {
        [JsonProperty("greetings")]
        public List<GreetingAndSignatureItem> Greetings { get; set; }
        [JsonProperty("signatures")]
        public List<GreetingAndSignatureItem> Signatures { get; set; }
        public string ErrorMessage { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
