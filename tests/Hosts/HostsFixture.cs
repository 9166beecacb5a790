using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Hosts;
using Hosts.Backend;
using TordeNia.DataAccess.Authentication;
using TordeNia.Widget;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Http;
using Xunit;

namespace TordeNia.Tests.Hosts
{
    /// <summary>
    /// Starts stubs/Hosts in-process on free ports and builds the Core objects as the App does, with the App's
    /// settings (App.config) pointing at those ports.
    /// </summary>
    public sealed class HostsFixture : IAsyncLifetime
    {
        /// <summary>
        /// Passed to AuthenticateAsync on every sign-in, together with InstallationContext.
        /// </summary>
        public const string Version = "4.2.0";
        public const string InstallationContext = "tests";

        public StandIns Hosts { get; private set; }

        /// <summary>What the backend stand-in holds; tests may read it or make its next answer fail.</summary>
        public BackendStore Backend => Hosts.Backend.Store;

        public SettingsManager Settings { get; private set; }
        public EndPoints EndPoints { get; private set; }
        public IBuddyLoggerFactory LoggerFactory { get; } = new BuddyNLoggerFactory();
        public IBuddyHttpClientFactory ClientFactory { get; private set; }
        public AuthenticationService Authentication { get; private set; }

        public async Task InitializeAsync()
        {
            // The hosts are started first because their URLs, and so the settings below, are only
            // known once they listen.
            Hosts = await StandIns.StartAsync(freePorts: true);
            // All three settings point at the backend's root URL.
            foreach (var key in new[] { "ConnectHost", "ConnectWebHost", "InstallerHostName" })
            {
                ConfigurationManagerWrapper.SetAppSetting(key, Hosts.Backend.Url);
            }

            // All settings are written before the Core objects below are created from them.
            ConfigurationManagerWrapper.SetAppSetting("NHSApiHost", Hosts.Backend.Url + "nhs-api/");
            ConfigurationManagerWrapper.SetAppSetting("NHSPublicHost", Hosts.Backend.Url + "nhs/");

            Settings = new SettingsManager();
            EndPoints = new EndPoints(Settings);
            ClientFactory = new BuddyHttpClientFactory(LoggerFactory);
            Authentication = new AuthenticationService(EndPoints, LoggerFactory);
        }

        /// <summary>Signs in a user of the seed data; the result hands its token to the repositories.</summary>
        public async Task<SignedInUser> SignInAsync(string userName, string password)
        {
            var session = await Authentication.AuthenticateAsync(userName, password, Version, InstallationContext);
            return new SignedInUser(session);
        }

        /// <summary>A folder of its own for files a test writes (e.g. the accounts file).</summary>
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so every call gets a distinct
            // folder under the temp path. The trailing separator lets a caller append a file name
            // by plain concatenation.
            var folder = Path.Combine(Path.GetTempPath(), "tordenia-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on when it is asked for.</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port, which is read back before the listener
            // stops.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task DisposeAsync()
        {
            await Hosts.DisposeAsync();
        }
    }

    /// <summary>The signed-in user as the repositories see it (the App's BuddyState plays this part).</summary>
    public sealed class SignedInUser : ILoggedInTokenProvider
    {
        public SignedInUser(UserSession session)
        {
            Session = session;
        }

        /// <summary>Set to another user's session when another user logs in.</summary>
        public UserSession Session { get; set; }
        /// <summary>
        /// The getters read Session on every call, so replacing Session switches the token and user
        /// id for every repository that holds this object, without rebuilding them.
        /// </summary>
        public string LoggedInToken => Session.User.LoggedInToken;
        public string LoggedInUserId => Session.User.Id;
        public DateTime TokenValidTo => Session.User.TokenValidTo;
        /// <summary>
        /// Compared with local time; a token whose TokenValidTo equals now already counts as out of
        /// date.
        /// </summary>
        public bool IsTokenOutOfDate => TokenValidTo <= DateTime.Now;
    }

    /// <summary>
    /// Every class marked [Collection(Name)] shares one HostsFixture, so the hosts start once and
    /// those classes run one after another. Changes one test makes to the backend are seen by later
    /// tests.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class HostsCollection : ICollectionFixture<HostsFixture>
    {
        public const string Name = "Hosts";
    }
}
