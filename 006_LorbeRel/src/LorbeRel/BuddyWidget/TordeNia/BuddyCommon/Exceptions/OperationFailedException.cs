using System;

namespace TordeNia.Widget.BuddyCommon.Exceptions
{
    /// <summary>
    /// An operation of a window (loading or fetching its data) failed; the message names the operation.
    /// </summary>
    public class OperationFailedException : Exception
    {
        public OperationFailedException(string operation, Exception innerException) : base(operation + " failed", innerException)
        { }
    }
}
