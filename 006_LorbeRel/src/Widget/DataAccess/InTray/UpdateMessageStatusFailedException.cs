/*
 * Reports a failed message status update, passing a fixed message, the error code and the cause to
 * BuddyException.
 */
using System;
using TordeNia.Widget.BuddyCommon.Exceptions;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class UpdateMessageStatusFailedException : BuddyException
    {
        public UpdateMessageStatusFailedException(int errorCode, Exception innerException) 
            : base("Message status update operation failed.", errorCode, innerException)
        {
            
        }
    }
}
