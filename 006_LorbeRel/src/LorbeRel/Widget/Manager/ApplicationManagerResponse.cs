/*
 * Carries a call's result: HTTP status, success flag, error text, an identifier and token expiry
 * details.
 */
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

        /// <summary>Whether the token was out of date when it was checked.</summary>
        public bool IsOutOfDate { get; set; }
        public string TokenLifetime { get; set; }
        /// <summary>
        /// Message and StatusCode are aliases: they read and write errorMessage and statusCode, so
        /// setting either name changes the same value.
        /// </summary>
        public string Message { get => errorMessage; set => errorMessage = value; }
        public HttpStatusCode StatusCode { get => statusCode; set => statusCode = value; }
    }
}
