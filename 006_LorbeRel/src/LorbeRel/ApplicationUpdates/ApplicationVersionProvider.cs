/*
 * Reports the running assembly's product version and file write time, and picks the newest update
 * installer that fits this install. The constructor reads that version data and sets an installer
 * context from which of two candidate executable locations exists. RefreshAsync then asks the
 * repository for update infos and keeps the highest-versioned applicable one in InstallerInfo,
 * which CanUpdate reflects. While the context is undefined, RefreshAsync does nothing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget.ApplicationUpdates
{
    public class ApplicationVersionProvider : IApplicationVersionProvider
    {
        private const string ExeLocalPath = "talnoVik\\lorbeRel\\Bin\\lorbeRel.exe";
        private const string WidgetProductCode = "BW";

        private readonly IApplicationRepository _applicationRepository;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IBuddyLogger _logger;


        public ApplicationVersionProvider(
            IApplicationRepository applicationRepository,
            ISettingsProvider settingsProvider,
            IBuddyLoggerFactory buddyLoggerFactory)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The version string comes from the file version resource of the executing assembly's
            // file.
            InstalledVersionNumber = FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
            var applicationLocation = new Uri(assembly.CodeBase).LocalPath;
            // The code base URI is turned into a local path so the file's last write time can be
            // read.
            LastUpdated = System.IO.File.GetLastWriteTime(applicationLocation);
            _applicationRepository = applicationRepository;
            _settingsProvider = settingsProvider;

            _logger = buddyLoggerFactory.GetLoggerFor<ApplicationVersionProvider>();
            // Must run after _logger is assigned, because it logs when no context can be chosen.
            InitializeInstallerContext();
        }

        public string InstallerContext { get; private set; }

        public InstallerInfo InstallerInfo { get; private set; }

        public string InstalledVersionNumber { get; }

        public async Task RefreshAsync()
        {
            // No context means no lookup, so InstallerInfo keeps its current value, which is null
            // at first.
            if (IsInstallerContextUndefined)
            {
                return;
            }

            if (_settingsProvider == null)
            {
                _logger.Warn("SettingsProvider was not initialized", nameof(RefreshAsync));
                return;
            }

            _logger.Info("Looking for applicable updates", nameof(RefreshAsync));
            var updates = await _applicationRepository.GetUpdateInfosAsync();

            // Sorting with Version.Parse keeps numeric order: of "1.2.0" and "1.10.0", "1.10.0"
            // comes last and is chosen, which string order would not do. A ProductVersion that
            // cannot be parsed makes Version.Parse throw and fails the refresh.
            InstallerInfo = updates.Where(IsApplicableUpdate).OrderBy(u => Version.Parse(u.ProductVersion)).LastOrDefault();
            _logger.Info(
                InstallerInfo != null
                    ? $"A new applicable update has been found, version: {InstallerInfo.ProductVersion}"
                    : "No applicable updates have been found", nameof(RefreshAsync));
        }


        public DateTime LastUpdated { get; private set; }

        public bool CanUpdate => InstallerInfo != null;

        private void InitializeInstallerContext()
        {
            var exeMyGPFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ExeLocalPath);
            var exeRegistryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), ExeLocalPath);

            var doesMyGPExists = System.IO.File.Exists(exeMyGPFolderPath);
            var doesMyGPRegistryExists = System.IO.File.Exists(exeRegistryPath);

            // When both copies exist, the context stays null and updates stay disabled.
            if (doesMyGPExists && doesMyGPRegistryExists)
            {
                _logger.Debug($"Both files exist {nameof(exeMyGPFolderPath)}: {exeMyGPFolderPath}, exeRegistryPath: {exeRegistryPath}", "InitializeInstallerContext");
                return;
            }

            if (!doesMyGPExists && !doesMyGPRegistryExists)
            {
                _logger.Debug($"Neither file exists:{nameof(exeMyGPFolderPath)}: {exeMyGPFolderPath}, exeRegistryPath: {exeRegistryPath}", "InitializeInstallerContext");
                return;
            }

            // Exactly one copy exists here, and the CommonApplicationData copy takes precedence in
            // choosing the name.
            InstallerContext = doesMyGPExists ? "Program.sbs" : "BuddyWidgets";
        }

        private bool IsInstallerContextUndefined => InstallerContext == null;

        /// <summary>
        /// The installed version string must match an entry in TargetVersions exactly, and the
        /// context must equal this instance's.
        /// </summary>
        private bool IsApplicableUpdate(InstallerInfo installerInfo)
        {
            // If the update is an MSI for this installer context that applies to the installed version, we like it.

            return installerInfo != null
                   && installerInfo.InstallerType == "msi"
                   && installerInfo.InstallerContext == InstallerContext
                   && installerInfo.TargetVersions.Contains(InstalledVersionNumber);
        }
    }
}
