/*
 * Wraps one NLog logger, named at construction, and forwards each severity level to the matching
 * NLog method, with or without an exception. Every message gets the logger name and the calling
 * member put in front of it. The compiler fills in the calling member through CallerMemberName, so
 * callers normally pass only the message. Passing that argument explicitly replaces the member
 * name shown.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace TordeNia.Widget.Common.Logging
{
    public class BuddyNLogger : IBuddyLogger
    {
        private readonly NLog.Logger _logger;
        /// <summary>
        /// Kept next to the NLog logger because it is written into every message text.
        /// </summary>
        private readonly string _loggerName;

        public BuddyNLogger(string loggerName)
        {
            _logger = NLog.LogManager.GetLogger(loggerName);
            _loggerName = loggerName;
        }

        public void Fatal(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Fatal(GetFormattedMessage(message, callerMemberName));
        }

        /// <summary>
        /// The exception goes to NLog as its own argument and is not merged into the message
        /// string.
        /// </summary>
        public void Fatal(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Fatal(ex, GetFormattedMessage(message, callerMemberName));
        }

        public void Error(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Error(GetFormattedMessage(message, callerMemberName));
        }

        public void Error(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Error(ex, GetFormattedMessage(message, callerMemberName));
        }

        public void Warn(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Warn(GetFormattedMessage(message, callerMemberName));
        }

        public void Warn(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Warn(ex, GetFormattedMessage(message, callerMemberName));
        }

        public void Info(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Info(GetFormattedMessage(message, callerMemberName));
        }

        public void Info(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Info(ex, GetFormattedMessage(message, callerMemberName));
        }

        public void Debug(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Debug(GetFormattedMessage(message, callerMemberName));
        }

        public void Debug(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Debug(ex, GetFormattedMessage(message, callerMemberName));
        }

        public void Trace(string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Trace(GetFormattedMessage(message, callerMemberName));
        }

        public void Trace(Exception ex, string message, [CallerMemberName] string callerMemberName = "")
        {
            _logger.Trace(ex, GetFormattedMessage(message, callerMemberName));
        }

        /// <summary>
        /// Example: logger name "A.B", caller "Load" and message "done" give "A.B] [Load] done";
        /// only closing brackets and separators are added here.
        /// </summary>
        private string GetFormattedMessage(string message, string callerMemberName)
        {
            return _loggerName + "] [" + callerMemberName + "] " + message;
        }
    }
}
