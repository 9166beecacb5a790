/*
 * Checks that a line written to the monitor's named pipe is raised exactly once as an
 * ExternalCommand carrying the line's text.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using TordeNia.Widget.Launcher;
using Xunit;

namespace TordeNia.Tests.Launcher
{
    public class ExternalCommandMonitorTests
    {
        [Fact]
        public async Task ShowToolbarSentByTheShortcutIsRaisedOnce()
        {
            var monitor = new ExternalCommandMonitor();
            var received = new TaskCompletionSource<string>();
            var count = 0;
            monitor.ExternalCommand += (sender, message) =>
            {
                count++;
                // TrySetResult completes the task only once even if the event fires twice, while
                // count records every raise.
                received.TrySetResult(message);
            };
            monitor.Start();

            // as WidgetShortcut's SendCommandAsync writes it
            using (var pipe = new NamedPipeClientStream(".", "638447fe-eda4-483b-bfd8-e876f748519c", PipeDirection.Out))
            {
                // Waits up to 10000 ms for the monitor's end of the pipe to accept the connection.
                await pipe.ConnectAsync(10000);
                using (var writer = new StreamWriter(pipe))
                {
                    await writer.WriteLineAsync("ShowToolbar");
                    await writer.FlushAsync();
                }
            }

            Assert.Equal("ShowToolbar", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // The pause gives a second, duplicate raise time to arrive before the count is
            // checked.
            await Task.Delay(300);
            Assert.Equal(1, count);
        }
    }
}
