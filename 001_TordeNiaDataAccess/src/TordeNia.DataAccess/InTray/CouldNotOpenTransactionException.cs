/*
 * Signals that a transaction could not be opened, keeping the cause as InnerException.
 */
using System;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class CouldNotOpenTransactionException : Exception
    {
        public CouldNotOpenTransactionException(string message, Exception ex)
            : base(message, ex) { }
    }
}
