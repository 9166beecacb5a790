/*
 * Hands out BuddyNLogger instances named after a type's full name. It switches NLog logging on
 * when the class is first used, reports the configured log directory, and shuts NLog down on
 * request.
 */
using System;
using NLog;

namespace TordeNia.Widget.Common.Logging
{
    public class BuddyNLoggerFactory : IBuddyLoggerFactory
    {
        // NLog only supports string loggers - we need to translate types into a string
        // https://github.com/NLog/NLog/issues/1740
        static BuddyNLoggerFactory()
        {
            // Runs once, before the class is first used.
            LogManager.EnableLogging();
        }

        public string LogDirectory
        {
            get
            {
                // Needs a loaded NLog configuration defining a "logDirectory" variable; it is
                // rendered against an empty event.
                return LogManager.Configuration.Variables["logDirectory"].Render(LogEventInfo.CreateNullEvent());
            }
        }

        public IBuddyLogger GetLoggerFor<T>()
        {
            return new BuddyNLogger(typeof(T).FullName);
        }

        public void ShutdownAllLogging()
        {
            // Shutdown flushes and closes the targets first; DisableLogging then stops output from
            // loggers still used afterwards.
            LogManager.Shutdown();
            LogManager.DisableLogging();
        }
    }
}
