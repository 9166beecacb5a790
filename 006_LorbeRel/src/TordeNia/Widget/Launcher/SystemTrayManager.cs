/*
 * Runs the app's tray icon for its whole lifetime. StartAsync creates the icon, starts the version
 * check, hooks the clinical-system and external-command monitors, then waits for the check before
 * loading settings and building the menu. The stored _updateTask is shared state: every path that
 * can show the toolbar awaits it first, so the toolbar stays hidden when an update has begun. Menu
 * item 0 (show widget) is hidden whenever the toolbar is shown and made visible again by
 * WidgetClosedEvent. Quitting first waits for pending background saves, then deletes folders,
 * disposes the icon and raises QuitRequest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TordeNia.Common;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Maintenance;

namespace TordeNia.Widget.Launcher
{
    public class SystemTrayManager : ISystemTrayManager
    {
        /// <summary>
        /// Exact text an external command must carry to show the toolbar; any other command is
        /// ignored.
        /// </summary>
        private const string ShowToolbarCommand = "ShowToolbar";
        private const string UpdateText = "The app is updating to a new version and will start shortly, please wait...";
        /// <summary>
        /// Balloon display time in milliseconds, passed straight to ShowBalloonTip.
        /// </summary>
        private const int BalloonTimeoutMs = 10 * 1000; // 10 seconds
        private readonly IBuddyLogger _logger;
        private readonly IResourceProvider _resourceProvider;
        private readonly IWidgetManager _widgetManager;
        private readonly IApplicationVersionProvider _applicationVersionProvider;
        private readonly IApplicationUpdater _applicationUpdater;
        private readonly IClinicalSystemMonitor _clinicalSystemMonitor;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly Func<IAboutViewModel> _aboutViewModelFactory;
        private readonly ISettingsManager _settingsManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDirectoryLocationProvider _directoryLocationProvider;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;
        private NotifyIcon _notifyIcon;
        private IExternalCommandMonitor _externalCommandMonitor;
        /// <summary>
        /// Result of the version check: true means carry on normally, false means an update was
        /// started and the toolbar must not be shown.
        /// </summary>
        private Task<bool> _updateTask;

        public SystemTrayManager
        (
            IBuddyLoggerFactory loggerFactory,
            IResourceProvider resourceProvider,
            IWidgetManager widgetManager,
            IApplicationVersionProvider applicationVersionProvider,
            IApplicationUpdater applicationUpdater,
            IClinicalSystemMonitor clinicalSystemMonitor,
            IDispatchProvider dispatchProvider,
            IExternalCommandMonitor externalCommandMonitor,
            Func<IAboutViewModel> aboutViewModelFactory,
            ISettingsManager settingsManager,
            IDirectoryLocationProvider directoryLocationProvider,
            IEventAggregator eventAggregator,
            IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter
        )
        {
            _logger = loggerFactory.GetLoggerFor<SystemTrayManager>();
            _resourceProvider = resourceProvider;
            _widgetManager = widgetManager;
            _dispatchProvider = dispatchProvider;
            _applicationVersionProvider = applicationVersionProvider;
            _applicationUpdater = applicationUpdater;
            _clinicalSystemMonitor = clinicalSystemMonitor;
            _externalCommandMonitor = externalCommandMonitor;
            _aboutViewModelFactory = aboutViewModelFactory;
            _settingsManager = settingsManager;
            _eventAggregator = eventAggregator;
            _directoryLocationProvider = directoryLocationProvider;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;

            // Subscriptions are made here rather than in StartAsync, so events can reach this
            // instance as soon as it is constructed.
            _eventAggregator.Subscribe<WidgetClosedEvent>(this, OnWidgetClosed);
            _eventAggregator.Subscribe<UserNotificationEvent>(this, OnUserNotification);
        }

        /// <summary>
        /// Order matters: the icon must exist before the version check attaches its click handler
        /// or shows a balloon, and _updateTask must be set before the monitors start because their
        /// handlers await it.
        /// </summary>
        public async Task StartAsync(bool showToolbar)
        {
            InitializeIcon();
            _updateTask = EnsureVersionIsUpToDateAsync(showToolbar);

            _clinicalSystemMonitor.NewProcessStarted += ClinicalSystemMonitor_NewProcessStarted;
            _clinicalSystemMonitor.Start();
            _externalCommandMonitor.ExternalCommand += ExternalCommandClient_ExternalCommand;
            _externalCommandMonitor.Start();

            // Settings are loaded only after the check finishes, and on a started update the
            // method stops here without building the menu.
            var isUpToDate = await _updateTask;
            _settingsManager.LoadSettings();
            if (!isUpToDate)
                return;

            InitializeMenu();
            // An explicit showToolbar request wins; otherwise the saved preference applies, and
            // only when settings actually loaded.
            if (showToolbar || (_settingsManager.SettingsLoaded && _settingsManager.IsShowToolbarWithBuddyStartEnabled))
            {
                await ShowToolbarIfNotShownAsync();
            }
        }

        public event EventHandler QuitRequest;

        private void InitializeIcon()
        {
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Text = _resourceProvider.NotifyIconText;
            _notifyIcon.Icon = _resourceProvider.MyGpIcon;
            _notifyIcon.Visible = true;
        }

        private void InitializeMenu()
        {
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Text = _resourceProvider.NotifyIconText;
            _notifyIcon.ContextMenuStrip.Items.Add(_resourceProvider.ShowWidgetButtonText, null, ShowWidgetButton_Click);
            _notifyIcon.ContextMenuStrip.Items.Add(_resourceProvider.AboutButtonText, null, AboutButton_Click);
            _notifyIcon.ContextMenuStrip.Items.Add(_resourceProvider.ResetPositionButtonText, null, ResetButton_Click);
            // The Show item starts hidden and only appears after a WidgetClosedEvent, so it is
            // offered only while the toolbar is closed.
            _notifyIcon.ContextMenuStrip.Items[0].Visible = false;
            _notifyIcon.ContextMenuStrip.Items.Add("-");
            _notifyIcon.ContextMenuStrip.Items.Add(_resourceProvider.QuitButtonText, null, QuitButton_Click);
        }

        /// <summary>
        /// The view model is refreshed before being bound, so the dialog opens with current data;
        /// ShowDialog blocks until the window is closed.
        /// </summary>
        private async void AboutButton_Click(object sender, EventArgs e)
        {
            var aboutView = new AboutView();
            var viewModel = _aboutViewModelFactory();
            await viewModel.RefreshAsync();
            aboutView.DataContext = viewModel;
            var window = new TitleWindow(aboutView);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        private async void ResetButton_Click(object sender, EventArgs e)
        {
            // The returned task is discarded, so the click does not wait for the reset and does
            // not observe its errors.
            _ = _widgetManager.ResetWidgetPosition();
        }

        private async void ShowWidgetButton_Click(object sender, EventArgs e)
        {
            // Hides the Show item before showing, matching the state kept by
            // ShowToolbarIfNotShownAsync.
            _notifyIcon.ContextMenuStrip.Items[0].Visible = false;
            await ShowToolbarAsync();
        }

        private void QuitButton_Click(object sender, EventArgs e)
        {
            // When background saves are still pending, the quit is deferred: a topmost window for
            // those saves is shown on the dispatcher, and ProcessQuit runs from its Closed event
            // instead of here.
            if (!_clinicalSystemBackgroundWriter.CanExit)
            {
                var pendingSaveOperationsWindow = new PendingSaveOperationsWindow(_clinicalSystemBackgroundWriter);
                pendingSaveOperationsWindow.MakeVeryTopMostWindow = true;
                pendingSaveOperationsWindow.Closed += (object s, EventArgs args) => ProcessQuit();
                _ = _dispatchProvider.InvokeAsync(async () =>
                {
                    pendingSaveOperationsWindow.ShowDialog();
                });
                return;
            }

            ProcessQuit();
        }

        /// <summary>
        /// Shutdown sequence shared by both quit paths; it runs once per quit and disposes the
        /// icon, so it is meant to be the last thing this instance does.
        /// </summary>
        private void ProcessQuit()
        {
            _logger.Warn("QuitButton pressed", "Note, this is always returned to the Launcher via the widget");
            try
            {
                var path = _directoryLocationProvider.AppParentFolder;
                if (Directory.Exists(path))
                {
                    // Deletes every subfolder of the parent of AppParentFolder recursively, not
                    // just AppParentFolder itself; for example with AppParentFolder at A\B, all
                    // folders under A are removed, B included.
                    Directory.GetParent(path).GetDirectories().ToList().ForEach(d => d.Delete(true));
                }
            }
            catch
            {
                // Silent fail
            }

            // The icon is cleared and disposed, and DoEvents processes pending messages, before
            // listeners are told to quit.
            _notifyIcon.Icon = null;
            _notifyIcon.Dispose();
            Application.DoEvents();
            QuitRequest?.Invoke(this, EventArgs.Empty);
        }

        private void ClinicalSystemMonitor_NewProcessStarted(object sender, EventArgs e)
        {
            // New clinical-system processes only show the toolbar when settings loaded and the
            // matching option is on; the call is marshalled through the dispatcher because the
            // monitor raises this event itself.
            if (_settingsManager.SettingsLoaded)
            {
                if (_settingsManager.IsShowBuddyToolbarWithClinicalSystemEnabled)
                {
                    _dispatchProvider.BeginInvoke(async () =>
                    {
                        await ShowToolbarIfNotShownAsync();
                    });
                }
            }
        }

        private void ExternalCommandClient_ExternalCommand(object sender, string command)
        {
            if (command == ShowToolbarCommand)
            {
                _dispatchProvider.BeginInvoke(async () =>
                {
                    await ShowToolbarAsync();
                });
            }
        }

        /// <summary>
        /// Explicit requests tell the user when the toolbar is already open instead of silently
        /// doing nothing; the message box result is not used.
        /// </summary>
        private async Task ShowToolbarAsync()
        {
            if (_widgetManager.IsWidgetVisible)
            {
                _logger.Warn("Ignoring external command to show toolbar", "Already showing");
                var result = MessageBox.Show(string.Format("The {0} Toolbar is already visible - please use Alt-tab to find it", AppConstants.ApplicationName));
                return;
            }

            await ShowToolbarIfNotShownAsync();
        }

        /// <summary>
        /// Awaiting _updateTask again is cheap once it has completed, and it keeps early requests,
        /// such as monitor events during startup, waiting until the check is done.
        /// </summary>
        private async Task ShowToolbarIfNotShownAsync()
        {
            // A started update (false) suppresses the toolbar for every caller.
            if (!await _updateTask)
                return;
            if (!_widgetManager.IsWidgetVisible)
            {
                _notifyIcon.ContextMenuStrip.Items[0].Visible = false;
                await _widgetManager.ShowWidgetAsync(true);
            }
        }

        /// <summary>
        /// Returns true when no update is available or the check fails, so the app still starts;
        /// returns false only after BeginUpdateAsync was called.
        /// </summary>
        private async Task<bool> EnsureVersionIsUpToDateAsync(bool showToolbar)
        {
            try
            {
                // The click hint is attached only while the check or update runs; the finally
                // block detaches it on every exit path.
                _notifyIcon.Click += NotifyIcon_Click;
                await _applicationVersionProvider.RefreshAsync();
                if (!_applicationVersionProvider.CanUpdate)
                    return true;

                ShowNotification(UpdateText);
                await _applicationUpdater.BeginUpdateAsync(_applicationVersionProvider.InstallerInfo, false, showToolbar);
                return false;
            }
            catch (Exception e)
            {
                // Errors are logged and treated as up to date, so a failed check never blocks
                // startup.
                _logger.Error(e, "Failed to check version / update to later version", "");
                return true;
            }
            finally
            {
                _notifyIcon.Click -= NotifyIcon_Click;
            }
        }


        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show("Please click New Patient Button on Emis when you see this label. Do not alt-tab.");
        }

        private void ShowNotification(string text)
        {
            _notifyIcon.ShowBalloonTip(BalloonTimeoutMs, AppConstants.ApplicationName, text, ToolTipIcon.Info);
        }

        /// <summary>
        /// Any UserNotificationEvent text is shown as an info balloon using the same timeout as the
        /// update message.
        /// </summary>
        private void OnUserNotification(UserNotificationEvent args)
        {
            ShowNotification(args.Text);
        }

        private void OnWidgetClosed(WidgetClosedEvent args)
        {
            // Re-offers the Show item once the toolbar has been closed.
            _notifyIcon.ContextMenuStrip.Items[0].Visible = true;
        }
    }
}
