/*
 * Abstract base for exceptions that carry a numeric error code alongside the message.
 */
using System;
using TordeNia.Widget.MessageDialogs;

namespace TordeNia.Widget.BuddyCommon.Exceptions;

public abstract class BuddyException : Exception
{
    protected BuddyException(string message, int errorCode, Exception innerException) : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    protected BuddyException(string message, int errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    public int ErrorCode { get; }

    public virtual string GetUserErrorMessage()
    {
        // For example, Message "Save failed" with ErrorCode 42 gives "Save failed (error 42)".
        // Subclasses may override this.
        var dialogMessage = $"{Message} (error {ErrorCode})";

        return dialogMessage;
    }
}
