// Starts every stand-in host on 127.0.0.1 and keeps them running until Ctrl+C.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Hosts
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var hosts = await StandIns.StartAsync(freePorts: false);
            Console.WriteLine(hosts.Describe());
            Console.WriteLine("Ctrl+C stops them.");

            // Ctrl+C and SIGTERM stop the backend host, and with it this program
            var stop = new TaskCompletionSource();
            using (hosts.Backend.Stopping.Register(() => stop.TrySetResult()))
            {
                await stop.Task;
            }
        }
    }
}
