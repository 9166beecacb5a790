/*
 * Holds the About window's version and update state as bindable properties, each raising change
 * notification through the base class's SetProperty. Dependencies come in through the constructor,
 * and the logger is created per type from the factory. UpdateCommand forwards to the application
 * updater with the stored latest-version info. Whatever that field holds when the command runs is
 * what the updater receives.
 */
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MyGPService.Repository;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.Maintenance
{
    public class AboutWindowViewModel : ViewModelBase, IAboutWindowViewModel
    {
        private readonly IApplicationVersionProvider _applicationVersionProvider;
        private readonly IApplicationUpdater _applicationUpdater;
        private readonly ITordeNiaConnectRepository _connectRepository;
        private readonly IBuddyLogger _logger;

        /// <summary>
        /// Handed unchanged to the updater by ExecuteUpdateAsync; it must already describe the
        /// installer to apply when UpdateCommand runs.
        /// </summary>
        private InstallerInfo _latestVersionInfo;
        private string _installedVersionNumber;
        private string _lastUpdated;
        private string _updateText;
        private bool _isUpdateAvailable;
        private bool _canUpdate;
        private readonly ISettingsProvider _settingsProvider;
        private bool _isAvailableVesionVisible;


        public AboutWindowViewModel(IApplicationVersionProvider applicationVersionProvider,
            IApplicationUpdater applicationUpdater,
            ITordeNiaConnectRepository connectRepository,
            IBuddyLoggerFactory buddyLoggerFactory,
            ISettingsProvider settingsProvider)
        {
            _applicationVersionProvider = applicationVersionProvider;
            _applicationUpdater = applicationUpdater;
            _connectRepository = connectRepository;
            _logger = buddyLoggerFactory.GetLoggerFor<AboutWindowViewModel>();
            _settingsProvider = settingsProvider;

            
            // The command ignores its parameter and only awaits the update call.
            UpdateCommand = new RelayCommand(async _ =>
            {
                await ExecuteUpdateAsync();
            });
        }

        /// <summary>
        /// The setters are private, so only this class changes these values and bindings see them
        /// as read-only.
        /// </summary>
        public string InstalledVersionNumber
        {
            get => _installedVersionNumber;
            private set => SetProperty(ref _installedVersionNumber, value);
        }

        public string LastUpdated
        {
            get => _lastUpdated;
            private set => SetProperty(ref _lastUpdated, value);
        }

        public string UpdateText
        {
            get => _updateText;
            private set => SetProperty(ref _updateText, value);
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            private set => SetProperty(ref _isUpdateAvailable, value);
        }

        public bool CanUpdate
        {
            get => _canUpdate;
            private set => SetProperty(ref _canUpdate, value);
        }

        public bool IsAvailableVesionVisible
        {
            get => _isAvailableVesionVisible;
            private set => SetProperty(ref _isAvailableVesionVisible, value);
        }

        public ICommand UpdateCommand { get; }

        public async Task RefreshAsync()
        {
            await Task.CompletedTask;
        }

        private async Task ExecuteUpdateAsync()
        {
            // Both flags are fixed at false for every update started from this window.
            await _applicationUpdater.BeginUpdateAsync(_latestVersionInfo, false, false);
        }
    }
}
