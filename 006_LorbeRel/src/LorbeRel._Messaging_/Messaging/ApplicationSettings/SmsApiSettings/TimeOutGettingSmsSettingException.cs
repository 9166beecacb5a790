namespace TordeNia.Widget.MessagingWindow
{
    using System;

    /// <summary>
    /// An exception to sign that an attempt to retrieve the settings for sending Sms timed out
    /// </summary>
    public class TimeOutGettingSmsSettingException : Exception
    {
        #pragma warning disable CS1591

        /// <summary>
        /// Carries no message or inner exception; the type alone signals the timeout.
        /// </summary>
        public TimeOutGettingSmsSettingException() { }

        #pragma warning restore CS1591
    }
}
