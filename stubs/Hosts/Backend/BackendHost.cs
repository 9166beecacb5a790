// Stands in for the talnoVik backend API (the "Connect" host): an in-memory HTTP server on 127.0.0.1.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Hosts.Backend
{
    public sealed class BackendHost : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private BackendHost(WebApplication app, BackendStore store, string url)
        {
            _app = app;
            Store = store;
            Url = url;
        }

        /// <summary>What the backend holds: the seed data and all it has been sent since.</summary>
        public BackendStore Store { get; }

        /// <summary>The base address, ending in '/', e.g. http://127.0.0.1:5080/</summary>
        public string Url { get; }

        /// <summary>Signalled when the host is asked to stop (Ctrl+C, SIGTERM).</summary>
        public CancellationToken Stopping => _app.Lifetime.ApplicationStopping;

        public static async Task<BackendHost> StartAsync(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            var store = BackendStore.FromSeed();

            // the client joins some paths with a doubled '/', and the real gateway takes them
            app.Use((context, next) =>
            {
                context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "/", "/{2,}", "/"));
                return next(context);
            });
            app.Use(async (context, next) =>
            {
                var fault = store.TakeFault(context.Request.Path.Value);
                if (fault == null)
                {
                    await next(context);
                    return;
                }

                context.Response.StatusCode = fault.Value;
                await context.Response.WriteAsJsonAsync(BackendStore.Errors("ERROR_CODE_7", ((HttpStatusCode)fault.Value).ToString()));
            });
            app.UseRouting();
            foreach (var area in BackendAreas.All)
            {
                area(app, store);
            }

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new BackendHost(app, store, address.TrimEnd('/') + "/");
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
