/*
 * Checks that ClinicalSystemMonitor raises NewProcessStarted when a process named as the Demo
 * system begins running. The test copies /bin/sleep under that name into a fresh folder, starts it
 * for thirty seconds, and waits up to fifteen seconds for the event handler to complete a
 * TaskCompletionSource. The process is killed whether or not the event arrived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using Xunit;

namespace TordeNia.Tests.Clinical
{
    public class ClinicalSystemMonitorTests
    {
        /// <summary>
        /// The Demo practice system starting is seen by its process name; here a copy of sleep named as it is stands in for it.
        /// </summary>
        [Fact]
        public async Task RaisesNewProcessStartedWhenAClinicalSystemStarts()
        {
            var monitor = new ClinicalSystemMonitor(new ThreadingTimer(), new SettingsManager());
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the
            // monitor's event-raising thread inside TrySetResult.
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            monitor.NewProcessStarted += (sender, e) => started.TrySetResult(true);
            monitor.Start();

            var demoPractice = Path.Combine(HostsFixture.NewFolder(), "talnoVikPractice");
            File.Copy("/bin/sleep", demoPractice);
            File.SetUnixFileMode(demoPractice, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using var process = Process.Start(demoPractice, "30");
            try
            {
                // WhenAny returns whichever task finishes first, so if the delay wins, no event
                // came within the window and Assert.Same fails.
                Assert.Same(started.Task, await Task.WhenAny(started.Task, Task.Delay(TimeSpan.FromSeconds(15))));
            }
            finally
            {
                process.Kill();
            }
        }
    }
}
