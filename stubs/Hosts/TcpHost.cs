// Accepts TCP connections on 127.0.0.1 and serves each one on its own task until the client closes it or the host stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Hosts
{
    public sealed class TcpHost : IAsyncDisposable
    {
        private readonly TcpListener _listener;
        private readonly Func<NetworkStream, CancellationToken, Task> _serve;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private Task _accepting;

        private TcpHost(TcpListener listener, Func<NetworkStream, CancellationToken, Task> serve)
        {
            _listener = listener;
            _serve = serve;
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (0: a free port); <paramref name="serve"/> serves one connection.</summary>
        public static TcpHost Start(int port, Func<NetworkStream, CancellationToken, Task> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var host = new TcpHost(listener, serve);
            host._accepting = host.AcceptAsync();
            return host;
        }

        private async Task AcceptAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception) when (_stop.IsCancellationRequested)
                {
                    return;
                }

                lock (_clients)
                {
                    _clients.Add(client);
                }

                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try
                        {
                            await _serve(client.GetStream(), _stop.Token);
                        }
                        catch (Exception) when (_stop.IsCancellationRequested || !client.Connected)
                        {
                        }
                        catch (IOException)
                        {
                        }
                    }
                });
            }
        }

        public async ValueTask DisposeAsync()
        {
            _stop.Cancel();
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }

            await _accepting;
        }
    }
}
