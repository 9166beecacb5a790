/*
 * Exception whose message the launcher shows the user before exiting.
 */
using System;

namespace TordeNia.WidgetShortcut
{
    public class BuddyException : Exception
    {
        public BuddyException(string message) : base(message)
        {
        }
    }
}
