using System;
using System.Net;
using TordeNia.DataAccess.Data;

namespace TordeNia.DataAccess.Http
{
    /// <summary>
    /// An error the talnoVik backend answered with: the first entry of its {"errors":[{"code","message"}]} body.
    /// </summary>
    public class ConnectException : Exception
    {
        public ConnectException(ConnectError connectError, HttpStatusCode statusCode)
            : base(connectError?.Code)
        {
            ErrorMessage = connectError?.Code ?? string.Empty;
            Details = connectError?.Message ?? string.Empty;
            StatusCode = statusCode;
        }

        /// <summary>The backend's error code, e.g. "ERROR_CODE_3" or "174".</summary>
        public string ErrorMessage { get; }

        /// <summary>The backend's text for the error.</summary>
        public string Details { get; }

        public HttpStatusCode StatusCode { get; }

        /// <summary>The HTTP status that a numeric error code stands for; 500 for any other code.</summary>
        public static HttpStatusCode ConvertToResponseCode(string code)
        {
            return int.TryParse(code, out var status) ? (HttpStatusCode)status : HttpStatusCode.InternalServerError;
        }
    }
}
