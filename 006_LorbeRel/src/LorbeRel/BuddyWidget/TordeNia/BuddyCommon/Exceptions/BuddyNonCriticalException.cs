using System;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.BuddyCommon.Exceptions;

/// <summary>
/// BuddyNonCriticalException exception indicates that underlying exception should be very simple and display to the user.
/// They should use this fact to decide whether to produce a new window to the user or just a log file pertaining to application level information
/// </summary>
public class BuddyNonCriticalException : Exception
{
    public BuddyNonCriticalException(string message) : base(message)
    { }

    public BuddyNonCriticalException(string message, Exception innerException) : base(message, innerException)
    { }

    /// <summary>
    /// GetFullMessage is run again on every read, so the text is never stored.
    /// </summary>
    public string ExceptionDetailingMessage => this.GetFullMessage();

    /// <summary>
    /// Each instance gets its own Guid at construction, and the value stays the same for that
    /// object's lifetime.
    /// </summary>
    public Guid ExceptionGuid { get; } = Guid.NewGuid();
}
