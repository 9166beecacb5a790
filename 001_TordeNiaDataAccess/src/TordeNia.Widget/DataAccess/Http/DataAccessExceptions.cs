/*
 * Defines an exception for failed deletes that keeps the underlying cause as its InnerException.
 */
using System;

namespace TordeNia.Widget.DataAccess.Http
{
    public class DeleteDataException : Exception
    {
        public DeleteDataException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
