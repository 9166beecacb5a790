/*
 * Two exception types that wrap an underlying exception with a message, passing both to Exception
 * so the cause stays available as InnerException.
 */
using System;
using System.Net;

namespace TordeNia.Widget.DataAccess
{
    public class GetMyGpDataException : Exception
    {
        public GetMyGpDataException(string message, Exception ex) : base(message, ex)
        {

        }
    }

    /// <summary>
    /// Each constructor sets at most one of StatusCode and ErrorCode, leaving the other at 0 unless
    /// assigned later through its setter.
    /// </summary>
    public class UpdateDataException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public int ErrorCode { get; set; }

        public UpdateDataException(string message, Exception ex) : base(message, ex)
        {
        }

        public UpdateDataException(string message, Exception ex, HttpStatusCode statusCode) : base(message, ex)
        {
            StatusCode = statusCode;
        }

        public UpdateDataException(string message, int errorCode, Exception ex) : base(message, ex)
        {
            ErrorCode = errorCode;
        }
    }
}
