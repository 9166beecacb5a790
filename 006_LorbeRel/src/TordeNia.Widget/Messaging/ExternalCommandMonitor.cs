/*
 * Receives text commands from other processes over a named pipe and raises ExternalCommand once
 * per line. Start launches a background loop that opens an inbound pipe server, waits for one
 * client, and reads lines until that client closes. It then disposes the pipe and opens a new one
 * for the next client. Handlers run on that background thread.
 */
using TordeNia.Widget.Common;
using System;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.IO;

namespace TordeNia.Widget.Launcher
{
    public class ExternalCommandMonitor : IExternalCommandMonitor
    {
        private const string PipeName = "638447fe-eda4-483b-bfd8-e876f748519c";
        public ExternalCommandMonitor()
        {
        }

        public event EventHandler<string> ExternalCommand;

        public void Start()
        {
            // The task is not awaited, so Start returns at once while the loop keeps running.
            _ = Task.Run(() => ProcessMessagesAsync());
        }

        private async Task ProcessMessagesAsync()
        {
            while (true)
            {
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In))
                {
                    await pipeServer.WaitForConnectionAsync();
                    using (StreamReader reader = new StreamReader(pipeServer))
                    {
                        while (true)
                        {
                            string message = await reader.ReadLineAsync();
                            if (message != null)
                            {
                                // got a message
                                ExternalCommand?.Invoke(this, message);
                            }
                            else
                            {
                                // ReadLineAsync gives null when the client ends the stream, so the
                                // inner loop exits and the pipe is disposed before a new server is
                                // created.
                                break;
                            }
                        }
                    }

                }
            }
        }
    }
}
