// The set of stand-in hosts this program runs: each one on 127.0.0.1, on its default port or on a free one.
using System;
using System.Text;
using System.Threading.Tasks;
using Hosts.Backend;
using Hosts.Demo;
using Hosts.Illusion;
using Hosts.SystmOne;

namespace Hosts
{
    public sealed class StandIns : IAsyncDisposable
    {
        public const int DefaultBackendPort = 5080;
        public const int DefaultSystmOnePort = 40700;
        public const int DefaultIllusionPort = 5081;

        /// <summary>The Demo system's port, which its client names: tests that start the Demo host take turns on it.</summary>
        public const int DemoPort = 8910;

        private StandIns()
        {
        }

        /// <summary>The talnoVik backend API.</summary>
        public BackendHost Backend { get; private set; }

        /// <summary>SystmOne's client integration service.</summary>
        public SystmOneHost SystmOne { get; private set; }

        /// <summary>The Illusion desktop client's local API.</summary>
        public IllusionHost Illusion { get; private set; }

        /// <summary>The talnoVik Demo practice system; only started with the others when they take their default ports.</summary>
        public DemoHost Demo { get; private set; }

        /// <summary>Starts every host; with <paramref name="freePorts"/> each takes a free port (tests), else its default.</summary>
        public static async Task<StandIns> StartAsync(bool freePorts)
        {
            var hosts = new StandIns();
            hosts.Backend = await BackendHost.StartAsync(freePorts ? 0 : DefaultBackendPort);
            hosts.SystmOne = SystmOneHost.Start(freePorts ? 0 : DefaultSystmOnePort);
            hosts.Illusion = await IllusionHost.StartAsync(freePorts ? 0 : DefaultIllusionPort);
            hosts.Demo = freePorts ? null : DemoHost.Start(DemoPort);
            return hosts;
        }

        public string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine($"talnoVik backend API: {Backend.Url}");
            text.AppendLine($"SystmOne client integration: 127.0.0.1:{SystmOne.Port}");
            text.AppendLine($"Illusion local API: http://127.0.0.1:{Illusion.Port}/");
            if (Demo != null)
            {
                text.AppendLine($"talnoVik Demo system: 127.0.0.1:{Demo.Port}");
            }
            return text.ToString();
        }

        public async ValueTask DisposeAsync()
        {
            if (Backend != null)
            {
                await Backend.DisposeAsync();
            }

            if (SystmOne != null)
            {
                await SystmOne.DisposeAsync();
            }

            if (Illusion != null)
            {
                await Illusion.DisposeAsync();
            }

            if (Demo != null)
            {
                await Demo.DisposeAsync();
            }
        }
    }
}
