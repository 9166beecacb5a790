/*
 * Exception for file system failures, carrying a message and the underlying exception.
 */
using System;

namespace TordeNia.Widget.DataAccess.FileSystem
{
    public class BuddyFileSystemException : Exception
    {
        public BuddyFileSystemException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
