/*
 * Downloads an installer package into a folder under the user's roaming application data, builds a
 * command line for it and starts InstallerLauncher.exe with that command line. BeginUpdateAsync
 * drives the flow. GetFilePath creates the folder and picks the target path, the repository
 * downloads the file there, and GetInstallParams builds the arguments, using GetLogPath for a
 * timestamped log file name. Only the two file names known to the switch get parameters; for any
 * other name the update stops after an error is logged. UpdateStarting is raised just before the
 * process starts and UpdateStarted just after.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget.ApplicationUpdates
{
    public class ApplicationUpdater : IApplicationUpdater
    {
        /// <summary>
        /// This value or ShowToolbarCode becomes the SHOWTOOLBARAPP value; this one is used when
        /// showToolbar is false.
        /// </summary>
        private const int RunOnTheBackgroundCode = 1;

        private const int ShowToolbarCode = 2;

        private IApplicationRepository _applicationRepository;
        private ITimeProvider _timeProvider;
        private IBuddyLogger _logger;

        public ApplicationUpdater(IApplicationRepository applicationRepository, ITimeProvider timeProvider, IBuddyLoggerFactory loggerFactory)
        {
            _applicationRepository = applicationRepository;
            _timeProvider = timeProvider;
            _logger = loggerFactory.GetLoggerFor<ApplicationUpdater>();
        }

        public event EventHandler UpdateStarting;

        /// <summary>
        /// Both folder paths are resolved once per instance and created on demand by GetFilePath
        /// and GetLogPath.
        /// </summary>
        private readonly string _installersFolder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\MyGpBuddy\InstallerFiles";

        private readonly string _logsFolder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\MyGpBuddy\ApplicationLogs";

        public event EventHandler UpdateStarted;

        public async System.Threading.Tasks.Task BeginUpdateAsync(InstallerInfo appInfo, bool isQuiet, bool showToolbar)
        {
            _logger.Info($"Install executable: {appInfo.FileName}, version {appInfo.ProductVersion}",
                "Started");

            var appPath = GetFilePath(appInfo.FileName);

            _logger.Info($"Install executable run: {appPath}",
                "Started");

            // The download is awaited before the parameters are built, so the file exists at the
            // path given to the launcher.
            await _applicationRepository.DownloadPackageAsync(appInfo.InstallerId, appPath);

            _logger.Info($"Params: {appPath}",
                "Started");

            var installParams = GetInstallParams(appInfo, appPath, isQuiet, showToolbar);

            // A null result means the file name is not supported, so no event is raised and no
            // process is started.
            if (installParams == null)
            {
                _logger.Error("No install parameters could be built for the installer", "Started");
                return;
            }

            System.Diagnostics.ProcessStartInfo applicationProcessInformation =
                new ProcessStartInfo
                {
                    FileName = "InstallerLauncher.exe",
                    Arguments = installParams,
                    UseShellExecute = false
                };

            if (UpdateStarting != null)
                UpdateStarting(this, new EventArgs());

            var process = System.Diagnostics.Process.Start(applicationProcessInformation);

            if (UpdateStarted != null)
                UpdateStarted(this, new EventArgs());
        }

        private string GetFilePath(string fileName)
        {
            var directory = new DirectoryInfo(_installersFolder);
            // Create does nothing when the directory already exists, so later updates reuse the
            // same folder.
            directory.Create();
            
            return Path.Combine(_installersFolder, fileName);
        }

        private string GetInstallParams(InstallerInfo appInfo, string filePath, bool isQuiet, bool showToolbar)
        {
            string logName = GetLogPath(appInfo);

            var strBuilder = new StringBuilder();

            // Each supported name has its own leading switches, and matching is exact and
            // case-sensitive.
            switch (appInfo.FileName)
            {
                case "MSWinTestSetup.exe":
                    strBuilder.Append("/quiet");
                    break;
                case "LaunchApps.exe":
                    strBuilder.Append(@"/install /quiet");
                    break;
                default:
                    _logger.Error($"The {appInfo.FileName} app still has configuration", $"shouldn't have attempted install");
                    return null;
            }

            // Quotes are stripped so a value cannot close its quoted FILENAME or LOG_NAME early; a
            // null stays null and Concat writes it as empty.
            var safeFilePath = filePath?.Replace("\"", string.Empty);
            var safeLogName = logName?.Replace("\"", string.Empty);

            strBuilder.Append(string.Concat(new[] {
                " FILENAME=\"",
                safeFilePath,
                "\" LOG_NAME=\"",
                safeLogName,
                "\""
            }));

            if (isQuiet)
            {
                strBuilder.Append(@" /quiet");
            }

            var showToolbarCode = showToolbar ? ShowToolbarCode : RunOnTheBackgroundCode;
            // For example, when showToolbar is true this appends  /v"SHOWTOOLBARAPP=""2""", with
            // the inner quotes doubled inside the /v value.
            strBuilder.Append($" /v\"SHOWTOOLBARAPP=\"\"{showToolbarCode}\"\"\"");

            return strBuilder.ToString();
        }

        private string GetLogPath(InstallerInfo appInfo)
        {
            var directory = new DirectoryInfo(_logsFolder);
            directory.Create();

            // The file name without its extension gets a second-resolution stamp, so
            // LaunchApps.exe yields LaunchApps_ followed by yyyyMMdd_HHmmss and .log.
            return Path.Combine(_logsFolder, $"{Path.GetFileNameWithoutExtension(appInfo.FileName)}_{_timeProvider.Now:yyyyMMdd_HHmmss}.log");
        }
    }
}
