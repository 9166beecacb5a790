/*
 * Pairs an HTTP status code with a typed result and an exception, so one object can carry either
 * outcome.
 */
using System;
using System.Net;

namespace TordeNia.DataAccess.Http
{
    public class HttpResult<T>
    {
        public HttpStatusCode StatusCode { get; set; }

        public T Result { get; set; }

        public Exception Error { get; set; }
    }
}
