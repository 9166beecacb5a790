/*
 * Exception for a failed send that can carry a numeric error code and an HTTP status code next to
 * the inner exception.
 */
using System;
using System.Net;

namespace TordeNia.Widget.DataAccess.Messaging
{
    public class SendMessageException : Exception
    {
        public SendMessageException(string message, Exception ex)
            : base(message, ex) { }

        public SendMessageException(string message, int errorCode, Exception ex)
            : base(message, ex)
        {
            ErrorCode = errorCode;
        }

        public SendMessageException(string message, int errorCode, Exception ex, HttpStatusCode statusCode)
            : base(message, ex)
        {
            ErrorCode = errorCode;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Stays 0 when a constructor does not set it; StatusCode likewise stays 0, which is not a
        /// named HttpStatusCode value.
        /// </summary>
        public int ErrorCode { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
