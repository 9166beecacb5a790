using NLog;

namespace TordeNia.Widget.Common.Logging
{
    /// <summary>
    /// Records a problem report in the toolbar's log, which "Send logs" and error reports upload to support.
    /// </summary>
    public static class TelemetryReporter
    {
        private static readonly Logger Logger = LogManager.GetLogger("Telemetry");

        public static void SendReport(string area, string message, string details, string reference, string className)
        {
            Logger.Warn("{0} | {1} | {2} | {3} | {4}", area, message, details, reference, className);
        }

        public static string ClassName(this object source)
        {
            return source.GetType().Name;
        }
    }
}
