// The set of stand-in hosts this program runs: each one on 127.0.0.1, on its default port or on a free one.
using System;
using System.Text;
using System.Threading.Tasks;
using Hosts.Backend;

namespace Hosts
{
    public sealed class StandIns : IAsyncDisposable
    {
        public const int DefaultBackendPort = 5080;

        private StandIns()
        {
        }

        /// <summary>The talnoVik backend API.</summary>
        public BackendHost Backend { get; private set; }

        /// <summary>Starts every host; with <paramref name="freePorts"/> each takes a free port (tests), else its default.</summary>
        public static async Task<StandIns> StartAsync(bool freePorts)
        {
            var hosts = new StandIns();
            hosts.Backend = await BackendHost.StartAsync(freePorts ? 0 : DefaultBackendPort);
            return hosts;
        }

        public string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine($"talnoVik backend API: {Backend.Url}");
            return text.ToString();
        }

        public async ValueTask DisposeAsync()
        {
            if (Backend != null)
            {
                await Backend.DisposeAsync();
            }
        }
    }
}
