using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MyGPService.Repository;

namespace TordeNia.Widget.Maintenance;

public class AboutViewModel : ViewModelBase, IAboutViewModel
{
    private readonly IApplicationVersionProvider _applicationVersionProvider;
    private readonly IApplicationUpdater _applicationUpdater;
    private readonly ITordeNiaConnectRepository _connectRepository;
    private readonly IBuddyLogger _logger;
    private InstallerInfo? _latestVersionInfo;
    private const bool ContinueOnDispatcher = true;

    public AboutViewModel(
        IApplicationVersionProvider applicationVersionProvider,
        IApplicationUpdater applicationUpdater,
        ITordeNiaConnectRepository connectRepository,
        IBuddyLoggerFactory buddyLoggerFactory,
        ISettingsProvider settingsProvider)
    {
        _applicationVersionProvider = applicationVersionProvider;
        _applicationUpdater = applicationUpdater;
        _connectRepository = connectRepository;
        _logger = buddyLoggerFactory.GetLoggerFor<AboutViewModel>();
        _settingsProvider = settingsProvider;

        async void UpdateHandler(object _) => await ExecuteUpdateAsync().ConfigureAwait(ContinueOnDispatcher);

        UpdateCommand = new RelayCommand(UpdateHandler);
    }

    private string _installedVersionNumber;

    public string InstalledVersionNumber
    {
        get => _installedVersionNumber;
        private set => SetProperty(ref _installedVersionNumber, value);
    }

    private string _lastUpdated;

    public string LastUpdated
    {
        get => _lastUpdated;
        private set => SetProperty(ref _lastUpdated, value);
    }

    private string _updateText;

    public string UpdateText
    {
        get => _updateText;
        private set => SetProperty(ref _updateText, value);
    }

    private bool _isUpdateAvailable;

    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        private set => SetProperty(ref _isUpdateAvailable, value);
    }

    private bool _canUpdate;

    public bool CanUpdate
    {
        get => _canUpdate;
        private set => SetProperty(ref _canUpdate, value);
    }

    private readonly ISettingsProvider _settingsProvider;

    private bool _isAvailableVesionVisible;

    public bool IsAvailableVesionVisible
    {
        get => _isAvailableVesionVisible;
        private set => SetProperty(ref _isAvailableVesionVisible, value);
    }

    public bool IsDisabled =>
#if DISABLE_UPDATE_MECHANISM
            true;
#else
        false;
#endif

    private static bool IsDebug =>
#if DEBUG
            true;
#else
        false;
#endif

    public ICommand UpdateCommand { get; }

    public async Task RefreshAsync()
    {
        await _applicationVersionProvider.RefreshAsync().ConfigureAwait(ContinueOnDispatcher);
        InstalledVersionNumber = _applicationVersionProvider.InstalledVersionNumber;
        LastUpdated = $"{_applicationVersionProvider.LastUpdated:g}";
        UpdateText = IsDisabled ? "Updating has been disabled in this version" : "Checking for updates.";

        var latestVersionInfo = _applicationVersionProvider.InstallerInfo ?? new InstallerInfo();

        IsUpdateAvailable = _applicationVersionProvider.CanUpdate;
        CanUpdate = ((IsUpdateAvailable || IsDebug)
                && !IsDisabled
                && latestVersionInfo.InstallerContext == _applicationVersionProvider.InstallerContext);

        _latestVersionInfo = latestVersionInfo;

        IsAvailableVesionVisible = latestVersionInfo.IsLatestVersionPreviouslyDownloaded || (!IsUpdateAvailable && IsUpdateAvailable);

        if (IsUpdateAvailable)
        {
            await _connectRepository.SaveUpdateVersionAvailableAsync(latestVersionInfo.ProductVersion).ConfigureAwait(ContinueOnDispatcher);
        }

        if (!CanUpdate && IsUpdateAvailable)
        {
            UpdateText = $"Updating cannot currently be completed on this version. New features are available in version {latestVersionInfo.ProductVersion} which will be incorporated in our next upgrade";
        }
        else if ((latestVersionInfo.IsInstallerRequired || !IsUpdateAvailable) && !latestVersionInfo.IsLatestVersionPreviouslyDownloaded && latestVersionInfo.IsForceNotify)
        {
            UpdateText = $"Updating cannot currently be completed. New features are available in version {latestVersionInfo.ProductVersion} which will be incorporated in our next upgrade";
        }
        else if (latestVersionInfo.IsLatestVersionPreviouslyDownloaded && IsDebug)
        {
            UpdateText = "Local version is later than Live version.  If the live version has been updated, you will need to uninstall this version and install the Production version again";
            IsAvailableVesionVisible = true;
        }
        else
        {
            UpdateText = IsDisabled ? "Updating has been disabled in this version" : string.Empty;
        }
    }

    private async Task ExecuteUpdateAsync()
    {
        await _applicationUpdater.BeginUpdateAsync(_latestVersionInfo, false, true).ConfigureAwait(ContinueOnDispatcher);
    }
}
