/*
 * Checks that an error report uploads the user's newest log files. The test points the toolbar's
 * NLog configuration at a new folder, seeds six dated log files with staggered write times and
 * logs one error. It then signs in, calls SendLogsAsync and reads the last support request the
 * backend received. That request must carry the user, severity, error number and the expected set
 * of files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common.Logging;
using Xunit;

namespace TordeNia.Tests.Diagnostics
{
    [Collection(HostsCollection.Name)]
    public class SendLogsTests
    {
        private readonly HostsFixture _hosts;

        public SendLogsTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task AnErrorReportUploadsTheNewestLogFilesTheToolbarWrote()
        {
            // the toolbar's own log configuration, writing to a folder of the test's
            var folder = HostsFixture.NewFolder();
            var config = new XmlLoggingConfiguration(Path.Combine("Logging", "NLog.config"));
            config.Variables["logDirectory"] = folder;
            LogManager.Configuration = config;
            try
            {
                for (var day = 1; day <= 6; day++)
                {
                    var old = Path.Combine(folder, $"lorbeRel_2020-01-0{day}.log");
                    File.WriteAllText(old, $"log of day {day}");
                    // Day 1 gets a write time nine days back and day 6 four days back, so write
                    // time rises with the day number. With today's file newest of all, the
                    // expected upload is days 3 to 6 plus today's file: the five latest.
                    File.SetLastWriteTime(old, DateTime.Now.AddDays(day - 10));
                }

                _hosts.LoggerFactory.GetLoggerFor<SendLogsTests>().Error("The message could not be filed");
                // Flushes so the error line is on disk before the report reads the files; the
                // final Contains check depends on it.
                LogManager.Flush();
                var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
                var reporting = new ReportingService(null, _hosts.EndPoints, user, _hosts.ClientFactory, _hosts.LoggerFactory);

                await reporting.SendLogsAsync("E-1042", ReportSeverity.Error);

                JsonNode received;
                lock (_hosts.Backend.Sync)
                {
                    // Read under the backend's lock and deep-cloned, so the node can be inspected
                    // after the lock is released.
                    received = _hosts.Backend.Items("supportrequests").Last().DeepClone();
                }

                Assert.Equal("a.carter", (string)received["username"]);
                Assert.Equal("Error", (string)received["severity"]);
                Assert.Equal("E-1042", (string)received["errorNumber"]);
                var files = received["files"].AsArray().ToDictionary(f => (string)f["fileName"], f => (string)f["content"]);
                Assert.Equal(
                    new[] { "lorbeRel_2020-01-03.log", "lorbeRel_2020-01-04.log", "lorbeRel_2020-01-05.log", "lorbeRel_2020-01-06.log", $"lorbeRel_{DateTime.Now:yyyy-MM-dd}.log" },
                    files.Keys.OrderBy(k => k));
                Assert.Contains("The message could not be filed", files[$"lorbeRel_{DateTime.Now:yyyy-MM-dd}.log"]);
            }
            finally
            {
                // Cleared even when an assertion fails, so later tests in the shared collection
                // stop logging into this folder.
                LogManager.Configuration = null;
            }
        }
    }
}
