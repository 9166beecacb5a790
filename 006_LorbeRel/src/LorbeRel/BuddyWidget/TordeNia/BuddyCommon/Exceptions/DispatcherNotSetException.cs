/*
 * An exception type that only passes a message to its base.
 */
using System;

namespace TordeNia.Widget.BuddyCommon.Exceptions;

public class DispatcherNotSetException : Exception
{
    public DispatcherNotSetException(string message) : base(message)
    {
    }
}
