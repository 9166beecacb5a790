/*
 * Sends logs asynchronously at a given severity, optionally tagged with an error number.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.Common.Logging
{
    public interface IReportingService
    {
        Task SendLogsAsync(string errorNumber, ReportSeverity severity);
        Task SendLogsAsync(ReportSeverity severity);
    }

    /// <summary>
    /// The values start at 1, so default(ReportSeverity), which is 0, matches no member.
    /// </summary>
    public enum ReportSeverity
    {
        Error = 1,
        Logs = 2,
    };
}
