/*
 * Exception types for in-tray data access. Each derives from BuddyException and passes a message,
 * an error code and, in most constructors, an inner exception to the base class.
 */
using TordeNia.Widget.BuddyCommon.Exceptions;
using System;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class InTrayException : BuddyException
    {
        /// <summary>
        /// Always reports error code 0, whatever failure it wraps.
        /// </summary>
        public InTrayException(string message, Exception ex) : base(message, 0, ex)
        {
        }
    }

    public class GetConversationDetailException : BuddyException
    {
        public GetConversationDetailException(string message, int errorCode, Exception ex) : base(message, errorCode, ex)
        {
        }
    }

    public class BuddyRollbackException : BuddyException
    {
        public BuddyRollbackException(string message, int errorCode, Exception ex) : base(message, errorCode, ex)
        {
        }

        /// <summary>
        /// Overload for when there is no inner exception to attach.
        /// </summary>
        public BuddyRollbackException(string message, int errorCode) : base(message, errorCode)
        {
        }
    }

    public class AddMessageToPatientClinicalRecordFailedException : BuddyException
    {
        /// <summary>
        /// The message is fixed, so callers supply only the code and the cause.
        /// </summary>
        public AddMessageToPatientClinicalRecordFailedException(int errorCode, Exception exception) : base(
            "Adding to clinical record failed: Server error",
            errorCode, exception)
        {
        }
    }
}
