// Stands in for the talnoVik Demo practice system: text commands over TCP on 127.0.0.1, answered by the practice of DemoPractice.cs.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Hosts.Demo
{
    public sealed class DemoHost : IAsyncDisposable
    {
        /// <summary>Ends each command the client writes.</summary>
        private const char Delimiter = (char)0x13;

        private readonly TcpHost _tcp;

        private DemoHost(DemoPractice practice, int port)
        {
            Practice = practice;
            _tcp = TcpHost.Start(port, ServeAsync);
        }

        /// <summary>The Demo practice: its patients, their attachments and all filed into them.</summary>
        public DemoPractice Practice { get; }

        public int Port => _tcp.Port;

        public static DemoHost Start(int port) => new DemoHost(DemoPractice.Load(), port);

        // each command ends with the delimiter; each answer is written at once, with nothing after it
        private async Task ServeAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            var decoder = Encoding.UTF8.GetDecoder();
            var buffer = new byte[8192];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var received = new StringBuilder();
            while (true)
            {
                int end;
                while ((end = received.ToString().IndexOf(Delimiter)) < 0)
                {
                    var read = await stream.ReadAsync(buffer, cancellationToken);
                    if (read == 0)
                    {
                        return;
                    }

                    received.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                }

                var command = received.ToString(0, end);
                received.Remove(0, end + 1);
                await stream.WriteAsync(Encoding.UTF8.GetBytes(Practice.Answer(command)), cancellationToken);
            }
        }

        public ValueTask DisposeAsync() => _tcp.DisposeAsync();
    }
}
