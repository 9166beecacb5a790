using System;

namespace TordeNia.Widget.BuddyCommon.Exceptions
{
    /// <summary>
    /// The messaging window could not prepare or send a message.
    /// </summary>
    public class SendMessageCommandException : Exception
    {
        public SendMessageCommandException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
