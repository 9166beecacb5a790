/*
 * An exception type that only forwards a message to Exception.
 */
using System;

namespace TordeNia.Widget.BuddyCommon;

public class SingletonViolationException : Exception
{
    public SingletonViolationException(string message) : base(message)
    {
    }
}
