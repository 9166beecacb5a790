// Stands in for SystmOne's client integration service: XML requests and responses over TCP on 127.0.0.1, answered by the SystmOne unit of SystmOneUnit.cs.
using System;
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
            _tcp = TcpHost.Start(port, RequestEnd, Answer);
        }

        /// <summary>The practice's SystmOne: its patients' records and all filed into them.</summary>
        public SystmOneUnit Unit { get; }

        public int Port => _tcp.Port;

        public static SystmOneHost Start(int port) => new SystmOneHost(SystmOneUnit.Load(), port);

        // one request after another on the same connection: each is an XML document followed by the end-of-transaction
        // string; each answer is one XML document with no declaration and nothing after it
        private string Answer(string text)
        {
            var request = XElement.Parse(text.Substring(text.IndexOf(RequestStart, StringComparison.Ordinal)));
            return Unit.Answer(request).ToString(SaveOptions.DisableFormatting);
        }

        public ValueTask DisposeAsync() => _tcp.DisposeAsync();
    }
}
