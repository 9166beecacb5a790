using System.Net;

namespace TordeNia.Widget.Manager
{
    public class ApplicationManagerResponse
    {
        public ApplicationManagerResponse() { }
        public HttpStatusCode statusCode { get; set; }
        public bool callSuccessful { get; set; }
        public string errorMessage { get; set; }
        public string guid { get; set; }
    }
}
