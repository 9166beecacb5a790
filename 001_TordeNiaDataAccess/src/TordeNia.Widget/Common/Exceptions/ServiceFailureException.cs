using System;

namespace TordeNia.Widget.Common.Exceptions
{
    /// <summary>
    /// A talnoVik service answered a request with a failure (e.g. a wrong user name or password).
    /// </summary>
    public class ServiceFailureException : Exception
    {
        /// <summary>
        /// As AuthenticationService throws it, the message holds the call, the HTTP status and the
        /// raw reply body.
        /// </summary>
        public ServiceFailureException(string message)
            : base(message)
        {
        }
    }
}
