/*
 * Thrown with a message and the causing exception, which becomes InnerException.
 */
using System;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class InvalidDataReturnedException : Exception
    {
        public InvalidDataReturnedException(string message, Exception ex)
            : base(message, ex) { }
    }
}
