// Stands in for the talnoVik Demo practice system: text commands over TCP on 127.0.0.1, answered by the practice of DemoPractice.cs.
using System;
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
            // each command ends with the delimiter; each answer is written at once, with nothing after it
            _tcp = TcpHost.Start(port, Delimiter.ToString(), command => Practice.Answer(command.TrimEnd(Delimiter)));
        }

        /// <summary>The Demo practice: its patients, their attachments and all filed into them.</summary>
        public DemoPractice Practice { get; }

        public int Port => _tcp.Port;

        public static DemoHost Start(int port) => new DemoHost(DemoPractice.Load(), port);

        public ValueTask DisposeAsync() => _tcp.DisposeAsync();
    }
}
