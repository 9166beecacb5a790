/*
 * Immutable value holding an error message with an optional number and exception, which default to
 * zero and null when the caller leaves them out.
 */
namespace TordeNia.Widget.Common.Exceptions
{
    using System;

    public struct ErrorReport
    {
        public ErrorReport(string errorMessage, int errorNumber = 0, Exception exception = null)
        {
            ErrorMessage = errorMessage;
            ErrorNumber = errorNumber;
            Exception = exception;
        }

        public string ErrorMessage { get; private set; }
        public Exception Exception { get; private set; }
        public int ErrorNumber { get; private set; }
    }
}
