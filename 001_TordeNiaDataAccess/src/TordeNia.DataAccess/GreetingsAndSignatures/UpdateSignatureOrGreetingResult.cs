/*
 * Holds an update's outcome: a success flag and a data payload mapped from JSON, plus an error
 * message and an HTTP status.
 */
using System.Net;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public class UpdateSignatureOrGreetingResult
    {
        [JsonProperty("greetings")]
        public bool Success { get; set; }
        [JsonProperty("data")]
        public UpdateSignatureOrGreetingResultData Data { get; set; }
        public string ErrorMessage { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
