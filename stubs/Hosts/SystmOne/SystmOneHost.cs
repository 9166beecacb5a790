// Stands in for SystmOne's client integration service: XML requests and responses over TCP on 127.0.0.1, answered by the SystmOne unit of SystmOneUnit.cs.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Hosts.SystmOne
{
    public sealed class SystmOneHost : IAsyncDisposable
    {
        private const string RequestStart = "<ClientIntegrationRequest";
        private const string RequestEnd = "</ClientIntegrationRequest>";

        private readonly TcpHost _tcp;

        private SystmOneHost(SystmOneUnit unit, int port)
        {
            Unit = unit;
            _tcp = TcpHost.Start(port, ServeAsync);
        }

        /// <summary>The practice's SystmOne: its patients' records and all filed into them.</summary>
        public SystmOneUnit Unit { get; }

        public int Port => _tcp.Port;

        public static SystmOneHost Start(int port) => new SystmOneHost(SystmOneUnit.Load(), port);

        // one request after another on the same connection: each is an XML document followed by the end-of-transaction
        // string; each answer is one XML document with no declaration and nothing after it
        private async Task ServeAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            var decoder = Encoding.UTF8.GetDecoder();
            var buffer = new byte[8192];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var received = new StringBuilder();
            while (true)
            {
                int end;
                while ((end = received.ToString().IndexOf(RequestEnd, StringComparison.Ordinal)) < 0)
                {
                    var read = await stream.ReadAsync(buffer, cancellationToken);
                    if (read == 0)
                    {
                        return;
                    }

                    received.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                }

                var text = received.ToString(0, end + RequestEnd.Length);
                received.Remove(0, end + RequestEnd.Length);
                var request = XElement.Parse(text.Substring(text.IndexOf(RequestStart, StringComparison.Ordinal)));
                var answer = Encoding.UTF8.GetBytes(Unit.Answer(request).ToString(SaveOptions.DisableFormatting));
                await stream.WriteAsync(answer, cancellationToken);
            }
        }

        public ValueTask DisposeAsync() => _tcp.DisposeAsync();
    }
}
