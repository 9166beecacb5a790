/*
 * Covers the toolbar update path. An empty exe is written where a machine-wide install keeps it.
 * ApplicationVersionProvider then asks the backend for an installer and offers it only while the
 * installed version is among that installer's target versions. ApplicationUpdater downloads the
 * offered installer into the user's application data folder and raises UpdateStarting before
 * launching it. Each test deletes the exe in finally, and the first also resets the target
 * versions it changes on the shared backend.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.ApplicationUpdates;
using Xunit;

namespace TordeNia.Tests.Updates
{
    [Collection(HostsCollection.Name)]
    public class ApplicationUpdateTests
    {
        private readonly HostsFixture _hosts;

        public ApplicationUpdateTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        /// <summary>Puts the toolbar's exe where a machine-wide install has it, for as long as the test runs.</summary>
        private static string Install()
        {
            var exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"talnoVik\lorbeRel\Bin\lorbeRel.exe");
            var folder = Path.GetDirectoryName(exe);
            // GetDirectoryName can return null or empty for a root path, so the folder is created
            // only when there is one.
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            File.WriteAllText(exe, string.Empty);
            return exe;
        }

        private async Task<ApplicationRepository> RepositoryAsync()
        {
            var user = await _hosts.SignInAsync("b.okafor", "Riverside-2");
            return new ApplicationRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory, _hosts.Settings);
        }

        [Fact]
        public async Task TheUpdateCheckOffersOnlyAnInstallerMadeForTheInstalledVersion()
        {
            var exe = Install();
            // The backend's single installer entry is held on to, so that its targetVersions can
            // be changed and then reset.
            var installer = (JsonObject)_hosts.Backend.Items("installers").Single();
            try
            {
                var versions = new ApplicationVersionProvider(await RepositoryAsync(), _hosts.Settings, _hosts.LoggerFactory);

                await versions.RefreshAsync();
                // InstallerInfo and CanUpdate are saved now, because the second refresh replaces
                // them.
                var newer = versions.InstallerInfo;
                var offered = versions.CanUpdate;
                // Changes to the backend's JSON are made under its Sync lock, since the backend
                // can read the same data while serving requests.
                lock (_hosts.Backend.Sync)
                {
                    installer["targetVersions"] = new JsonArray("0.9.0.0");
                }

                await versions.RefreshAsync();

                Assert.True(offered);
                Assert.Equal("3.23.0.0", newer.ProductVersion);
                Assert.Contains(versions.InstalledVersionNumber, newer.TargetVersions);
                Assert.False(versions.CanUpdate);
                Assert.Null(versions.InstallerInfo);
            }
            finally
            {
                lock (_hosts.Backend.Sync)
                {
                    installer["targetVersions"] = new JsonArray("1.0.0.0", "3.22.3642.0");
                }

                File.Delete(exe);
            }
        }

        [Fact]
        public async Task TheUpdateDownloadsTheInstallerToTheFolderItIsRunFrom()
        {
            var exe = Install();
            try
            {
                var repository = await RepositoryAsync();
                var versions = new ApplicationVersionProvider(repository, _hosts.Settings, _hosts.LoggerFactory);
                // The provider and the updater share one repository, so both act for the same
                // signed-in user.
                var updater = new ApplicationUpdater(repository, new Widget.Common.TimeProvider(), _hosts.LoggerFactory);
                var starting = false;
                // The handler records that UpdateStarting was raised before the launch failed.
                updater.UpdateStarting += (sender, args) => starting = true;
                await versions.RefreshAsync();

                // the installer launcher is a Windows program: starting it is where the update stops here
                await Assert.ThrowsAsync<Win32Exception>(() => updater.BeginUpdateAsync(versions.InstallerInfo, false, true));

                // The installer is saved as LaunchApps.exe under the roaming application data
                // folder, and its content is the text the backend serves for version 3.23.0.0.
                var downloaded = Path.Combine($@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\MyGpBuddy\InstallerFiles", "LaunchApps.exe");
                Assert.Equal("talnoVik toolbar installer 3.23.0.0", File.ReadAllText(downloaded));
                Assert.True(starting);
                File.Delete(downloaded);
            }
            finally
            {
                File.Delete(exe);
            }
        }
    }
}
