/*
 * Extension methods on IBuddyLogger whose log entries carry the calling member's name, which the
 * compiler supplies through CallerMemberName. The enter and exit methods write trace markers. The
 * element start and end pair measures how long an activity took, with the start's returned string
 * passed back into the end call.
 */
using System.Runtime.CompilerServices;

namespace TordeNia.Widget.Common.Logging
{
    public static class BuddyLoggerExtensions
    {
        public static void EnterMethod(this IBuddyLogger logger, [CallerMemberName] string callerMemberName = "")
        {
            logger.Trace("Enter", callerMemberName);
        }

        public static void ExitMethod(this IBuddyLogger logger, [CallerMemberName] string callerMemberName = "")
        {
            logger.Trace("Exit", callerMemberName);
        }

        /// <summary>
        /// Logs the start of a user's action on a window element; the state returned goes to <see cref="LogElementEndActivity"/>.
        /// </summary>
        public static string LogElementStartActivity(this IBuddyLogger logger, int elementId, [CallerMemberName] string callerMemberName = "")
        {
            logger.Info($"Element {elementId} activity started", callerMemberName);
            // The current UTC tick count goes out as a decimal string, and the end call parses it
            // back.
            return System.DateTime.UtcNow.Ticks.ToString();
        }

        public static void LogElementEndActivity(this IBuddyLogger logger, int elementId, string state, [CallerMemberName] string callerMemberName = "")
        {
            // A state that fails to parse as a long gives zero elapsed rather than an exception;
            // for example, a 1,500,000-tick gap is 150 ms, since one tick is 100 ns.
            var elapsed = long.TryParse(state, out var ticks) ? System.DateTime.UtcNow - new System.DateTime(ticks, System.DateTimeKind.Utc) : System.TimeSpan.Zero;
            logger.Info($"Element {elementId} activity ended after {elapsed.TotalMilliseconds:0} ms", callerMemberName);
        }
    }
}
