/*
 * Uploads the most recently written log files, with a severity and an optional error number, as a
 * multipart form post to the support endpoint. The one-argument overload starts the two-argument
 * one and does not await it, so its own task completes before the upload does. Log files are
 * ranked by last write time within the logger factory's log directory. Each one is opened with
 * shared read-write access so that a file the logger still holds open can be read.
 */
namespace TordeNia.Widget.Common.Logging
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using TordeNia.Widget.BuddyCommon;
    using TordeNia.Widget.DataAccess;
    using TordeNia.Widget.DataAccess.Http;

    public partial class ReportingService : HttpRepositoryBase, IReportingService
    {
        /// <summary>
        /// At most this many log files go into one report, the newest first.
        /// </summary>
        private const int RecentLogCount = 5;

        private readonly IBuddyState _buddyState;
        private readonly IBuddyLoggerFactory _loggerFactory;

        public ReportingService(IBuddyState buddyState, IEndPoints endPoints, ILoggedInTokenProvider tokenProvider, IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory) : base(tokenProvider, endPoints, clientFactory)
        {
            _buddyState = buddyState;
            _loggerFactory = loggerFactory;
            Logger = loggerFactory.GetLoggerFor<ReportingService>();
        }

        protected override IBuddyLogger Logger { get; }

        public async Task SendLogsAsync(ReportSeverity severity)
        {
            _ = SendLogsAsync(null, severity);
        }

        public async Task SendLogsAsync(string errorNumber, ReportSeverity severity)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(severity.ToString()), "severity");
                if (!string.IsNullOrEmpty(errorNumber))
                {
                    content.Add(new StringContent(errorNumber), "errorNumber");
                }

                // the newest log is still open for writing
                foreach (var logFile in GetRecentLogs(RecentLogCount))
                {
                    // Each FileStream belongs to its StreamContent and is released when the
                    // multipart content is disposed at the end of the using block.
                    AddStreamContent(content, "logs", Path.GetFileName(logFile), new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }

                await PostAsync(EndPoints.EmailSupport, content);
            }
        }

        private IEnumerable<string> GetRecentLogs(int count)
        {
            var logFiles = Directory.GetFiles(_loggerFactory.LogDirectory);
            // If the directory holds fewer than count files, all of them are returned, and an
            // empty directory gives an empty sequence.
            var logDetails = logFiles.Select(fullName => new FileInfo(fullName))
                .OrderByDescending(fileInfo => fileInfo.LastWriteTime)
                .Take(count);
            return logDetails.Select(fileInfo => fileInfo.FullName);
        }

        private void AddStreamContent(MultipartContent content, string headerName, string fileName, Stream stream)
        {
            var fileContent = new StreamContent(stream);
            var encoding = System.Text.Encoding.UTF8;
            var header = $"form-data; name=\"{headerName}\"; filename=\"{fileName}\"";

            var bytes = encoding.GetBytes(header);
            // Each UTF-8 byte becomes one char, so a non-ASCII file name goes into the header as
            // its raw UTF-8 bytes; for example é becomes two chars, while an ASCII name is
            // unchanged.
            var result = string.Concat(bytes.Select(b => (char)b).ToArray());
            fileContent.Headers.Add("Content-Disposition", result);
            content.Add(fileContent);
        }
    }
}
