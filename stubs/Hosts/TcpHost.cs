// Accepts TCP connections on 127.0.0.1 and serves each one on its own task until the client closes it or the host stops:
// text requests, one after another, each answered at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Hosts
{
    public sealed class TcpHost : IAsyncDisposable
    {
        private readonly TcpListener _listener;
        private readonly string _end;
        private readonly Func<string, string> _answer;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private Task _accepting;

        private TcpHost(TcpListener listener, string end, Func<string, string> answer)
        {
            _listener = listener;
            _end = end;
            _answer = answer;
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1:<paramref name="port"/> (0: a free port). Each request the client writes ends with
        /// <paramref name="end"/>: <paramref name="answer"/> is given the request with its end, and what it returns is written
        /// at once, with nothing after it.
        /// </summary>
        public static TcpHost Start(int port, string end, Func<string, string> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var host = new TcpHost(listener, end, answer);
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
                            await ServeAsync(client.GetStream(), _stop.Token);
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

        private async Task ServeAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            var decoder = Encoding.UTF8.GetDecoder();
            var buffer = new byte[8192];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var received = new StringBuilder();
            while (true)
            {
                int at;
                while ((at = received.ToString().IndexOf(_end, StringComparison.Ordinal)) < 0)
                {
                    var read = await stream.ReadAsync(buffer, cancellationToken);
                    if (read == 0)
                    {
                        return;
                    }

                    received.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                }

                var request = received.ToString(0, at + _end.Length);
                received.Remove(0, at + _end.Length);
                await stream.WriteAsync(Encoding.UTF8.GetBytes(_answer(request)), cancellationToken);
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
