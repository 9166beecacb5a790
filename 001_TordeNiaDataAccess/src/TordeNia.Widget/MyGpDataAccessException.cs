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

    public class UpdateDataException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public UpdateDataException(string message, Exception ex) : base(message, ex)
        {
        }

        public UpdateDataException(string message, Exception ex, HttpStatusCode statusCode) : base(message, ex)
        {
            StatusCode = statusCode;
        }
    }
}
