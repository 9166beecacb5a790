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
    }
}
