/*
 * Hosts a toolbar user control whose menu items and buttons each re-raise a public event, so the
 * owning window decides what every click does. The control itself only manages its looks: icon
 * brushes for the enabled, disabled and hover states, a grey overlay that blocks input, and an
 * in-tray icon kept current by an observer. Initialize must run before the control is loaded,
 * because the Loaded handler uses the observer to refresh the in-tray icon, subscribe and start
 * observing, and the Unloaded handler unsubscribes and stops it. The campaigns menu item opens the
 * address taken from the settings provider, and the send-logs item reports the outcome in a
 * dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Dictionaries;
using TordeNia.Widget.MessageDialogs;

namespace TordeNia.Widget.Themes
{
    public partial class TalnoVikBuddyToolbar : UserControl
    {
        /// <summary>
        /// Set only by Initialize; it stays null until then, and the campaigns menu item passes it
        /// to Process.Start.
        /// </summary>
        private string _campaignsUrl;

        /// <summary>
        /// Both services come from Initialize and are used later by click and load handlers without
        /// null checks, so those handlers depend on Initialize having run first.
        /// </summary>
        private IReportingService _reportingService;
        private IInTrayObserver _inTrayObserver;

        #region EventHandlers

        /// <summary>
        /// Each event is raised with this control as sender and the original RoutedEventArgs; with
        /// no subscribers, a click does nothing.
        /// </summary>
        public event EventHandler MaintainTemplatesClicked;
        public event EventHandler MaintainTemplateCategoriesClicked;
        public event EventHandler MaintainSettingsClicked;
        public event EventHandler DiagnosticsClicked;
        public event EventHandler LinkButtonClicked;
        public event EventHandler AboutClicked;
        public event EventHandler MinimiseButtonClicked;
        public event EventHandler SwitchAccountButtonClicked;
        public event EventHandler LogoffClicked;
        public event EventHandler CloseButtonClicked;
        public event EventHandler LoginClicked;
        public event EventHandler RunButtonClicked;
        public event EventHandler IntrayButtonClicked;
        public event EventHandler VideoButtonClicked;

        #endregion
        /// <summary>
        /// Both brushes are parsed from the same hex string; only the first is used, as the in-tray
        /// red circle colour when the in-tray button is disabled.
        /// </summary>
        private Brush _MessagesTodoEnabled = new BrushConverter().ConvertFromString("#0060CC") as Brush;
        private Brush _MessagesTodoDisabled = new BrushConverter().ConvertFromString("#0060CC") as Brush;

        /// <summary>
        /// Backing flag for Enabled; it is kept alongside IsEnabled but is only changed through the
        /// Enabled setter.
        /// </summary>
        private bool _Enabled;
        private Brush _IconColourEnabled;
        private Brush _IconColourDisabled;

        /// <summary>
        /// BrushConverter turns the hex strings into brushes; these two become the defaults for the
        /// menu logo and in-tray icon when the enabled properties are set.
        /// </summary>
        public TalnoVikBuddyToolbar()
        {
            InitializeComponent();
            BrushConverter bc = new BrushConverter();
            _IconColourEnabled = (Brush)bc.ConvertFromString("#FFF4F4F4");
            _IconColourDisabled = new BrushConverter().ConvertFromString("#0060CC") as Brush;
        }

        public void Initialize(ISettingsProvider settingsProvider, IBuddyLoggerFactory buddyLoggerFactory, IReportingService reportingService, IInTrayObserver inTrayObserver)
        {
            _campaignsUrl = settingsProvider.CampaignsUrl;
            _reportingService = reportingService;
            _inTrayObserver = inTrayObserver;
        }

        private void miTemplates_Click(object sender, RoutedEventArgs e)
        {
            // The handler is read into a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate to invoke.
            EventHandler eh = MaintainTemplatesClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miTemplateCategories_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = MaintainTemplateCategoriesClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miSettings_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = MaintainSettingsClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = DiagnosticsClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = LinkButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = AboutClicked;
            if (eh != null)
                eh(this, e);
        }

        /// <summary>
        /// This menu item and btnMinimise_Click below both raise MinimiseButtonClicked, so
        /// subscribers cannot tell which one was used.
        /// </summary>
        private void miMinimise_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = MinimiseButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miSwitchAccount_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = SwitchAccountButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miLogout_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = LogoffClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miLogin_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = LoginClicked;
            if (eh != null)
                eh(this, e);
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = CloseButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = VideoButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void btnMinimise_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = MinimiseButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = RunButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        #region Properties
        /// <summary>
        /// These three properties pass straight through to the menu items' IsEnabled, which WPF
        /// uses to block their clicks.
        /// </summary>
        public bool CloseButtonEnabled { get { return miExit.IsEnabled; } set { miExit.IsEnabled = value; } }
        public bool LinkButtonEnabled { get { return miHelp.IsEnabled; } set { miHelp.IsEnabled = value; } }
        public bool MinimiseButtonEnabled { get { return miMinimise.IsEnabled; } set { miMinimise.IsEnabled = value; } }
        /// <summary>
        /// Besides enabling the menu button, the setter swaps the logo brush, so the logo colour
        /// follows the enabled state.
        /// </summary>
        public bool MenuButtonEnabled
        {
            get { return btnMenu.IsEnabled; }
            set
            {
                btnMenu.IsEnabled = value;
                if (value)
                    menu.MyGpLogoColor = _IconColourEnabled;
                else
                    menu.MyGpLogoColor = _IconColourDisabled;
            }
        }
        /// <summary>
        /// Disabling also sets the red circle brush; enabling leaves the red circle brush as it was
        /// and only restores the icon colour.
        /// </summary>
        public bool IntrayButtonEnabled
        {
            get
            {
                return btnIntray.IsEnabled;
            }
            set
            {
                btnIntray.IsEnabled = value;
                if (value)
                    intrayicon.myGPIntrayColor = _IconColourEnabled;
                else
                {
                    intrayicon.myGPIntrayColor = _IconColourDisabled;
                    intrayicon.myGPIntrayRedCircleColor = _MessagesTodoEnabled;
                }
            }
        }

        public bool MessagesIndicated
        {
            get { return intrayicon.Visible; }
            set { }
        }

        public void GrayOut(bool grayed) { }

        /// <summary>
        /// Setting IsEnabled on the control disables all of its child elements too, unless they are
        /// individually forced on.
        /// </summary>
        public bool Enabled { get { return _Enabled; } set { _Enabled = value; this.IsEnabled = value; } }
        /// <summary>
        /// Changing these brushes does not repaint anything at once; they are applied the next time
        /// MenuButtonEnabled or IntrayButtonEnabled is set.
        /// </summary>
        public Brush IconColourEnabled { get { return _IconColourEnabled; } set { _IconColourEnabled = value; } }
        public Brush IconColourDisabled { get { return _IconColourDisabled; } set { _IconColourDisabled = value; } }

        public string UserNameString
        {
            // ToString on the header throws if it is null, so a user name must be set before
            // reading.
            get { return miUserName.Header.ToString(); }
            set { miUserName.Header = value; }
        }
        #endregion

        #region Extra functions to bring this function inline with myGPBtn
        public Visibility IntrayVisibility
        {
            get { return btnIntray.Visibility; }
            set { btnIntray.Visibility = value; }
        }
        #endregion
        #region GrayOuts
        /// <summary>
        /// The overlay does not disable the controls; it blocks mouse input through its
        /// PreviewMouseDown handler until StopGrayout is called.
        /// </summary>
        public void Grayout()
        {
            GrayoutOverlay.Visibility = Visibility.Visible;
        }

        public void StopGrayout()
        {
            // A Hidden element takes no part in hit testing, so mouse input once again reaches the
            // controls beneath the overlay.
            GrayoutOverlay.Visibility = Visibility.Hidden;
        }
        #endregion

        private void btnIntray_Click(object sender, RoutedEventArgs e)
        {
            EventHandler eh = IntrayButtonClicked;
            if (eh != null)
                eh(this, e);
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opening the context menu in code makes a left click on the menu button show the
            // menu, not just a right click.
            ctxMenu.IsOpen = true ;
        }

        #region Icon MouseEvents
        private void menu_MouseEnter(object sender, MouseEventArgs e)
        {
            menu.MyGpLogoColor = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
        }

        private void menu_MouseLeave(object sender, MouseEventArgs e)
        {
            // The brush is looked up in this control's resources under that key string, not parsed
            // from it as the other leave handlers do.
            menu.MyGpLogoColor = (Brush)this.Resources["#FFF4F4F4"];
        }

        /// <summary>
        /// Each icon gets a white brush on mouse enter and goes back to its resting brush on mouse
        /// leave.
        /// </summary>
        private void messageicon_MouseEnter(object sender, MouseEventArgs e)
        {
            messageicon.patientColor = new BrushConverter().ConvertFromString("#FFFFFFFF") as Brush;
        }

        private void messageicon_MouseLeave(object sender, MouseEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();

            messageicon.patientColor = (Brush)brushConverter.ConvertFromString("#FFF4F4F4");
        }

        private void btnVideo_MouseEnter(object sender, MouseEventArgs e)
        {
            videoicon.myGPVideoCameraColor = new BrushConverter().ConvertFromString("#FFFFFFFF") as Brush;
        }

        private void btnVideo_MouseLeave(object sender, MouseEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();
            videoicon.myGPVideoCameraColor = (Brush)brushConverter.ConvertFromString("#FFF4F4F4");
        }

        private void btnIntray_MouseEnter(object sender, MouseEventArgs e)
        {
            intrayicon.myGPIntrayColor = new BrushConverter().ConvertFromString("#FFFFFFFF") as Brush;
        }

        private void btnIntray_MouseLeave(object sender, MouseEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();
            intrayicon.myGPIntrayColor = (Brush)brushConverter.ConvertFromString("#FFF4F4F4");
        }
        #endregion

        /// <summary>
        /// The handler is async void, so any exception escaping it would be lost; the catch shows
        /// it in a dialog, using the same Information message type as on success.
        /// </summary>
        private async void SendLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first argument is passed as null; the severity marks the report as a plain
                // log upload.
                await _reportingService.SendLogsAsync(null, ReportSeverity.Logs);
                MessageDialogService.ShowMessageDialog(SidePanelDictionary.SidePanel_SendLogsSucceeded_Message, Window.GetWindow(this), DisplayMessageType.Information);
            }
            catch (Exception ex)
            {
                MessageDialogService.ShowMessageDialog(ex.GetFullExceptionMessage(), Window.GetWindow(this), DisplayMessageType.Information);
            }
        }

        /// <summary>
        /// Marking the tunnelling mouse-down as handled stops the click from being processed
        /// further along the route while the overlay is shown.
        /// </summary>
        private void GrayoutOverlay_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Setup and release are tied to Loaded and Unloaded so that the observer runs only while
        /// the control is in the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetupIntrayObserver();
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ReleaseIntrayObserver();
        }

        private void SetupIntrayObserver()
        {
            // The icon is refreshed before subscribing, so it shows the current state even if no
            // change event ever arrives.
            UpdateIntrayIcon();
            _inTrayObserver.MyLastOpenConversationChanged += IntrayObserver_MyLastOpenConversationChanged;
            _inTrayObserver.ObservingException += IntrayObserver_ObservingException;
            _inTrayObserver.StartObserving();
        }

        private void ReleaseIntrayObserver()
        {
            // Unsubscribing before StopObserving keeps a late event from reaching a control that
            // has already been unloaded.
            _inTrayObserver.MyLastOpenConversationChanged -= IntrayObserver_MyLastOpenConversationChanged;
            _inTrayObserver.ObservingException -= IntrayObserver_ObservingException;
            _inTrayObserver.StopObserving();
        }

        private void IntrayObserver_MyLastOpenConversationChanged(object sender, EventArgs args)
        {
            UpdateIntrayIcon();
        }

        private void IntrayObserver_ObservingException(object sender, Exception ex)
        {
            // Dispatcher.Invoke runs the dialog on the control's UI thread, whichever thread
            // raises the observer's exception event.
            this.Dispatcher.Invoke(() =>
            {
                string caption = "Window Service";
                // The error code comes from the message's dictionary text, while the exception's
                // full message is shown as the details.
                var message = new BuddyErrorMessage(WarningMessageDictionary.WindowService_FailedToGetInTrayCount_Message);
                var error = message.GetErrorCode();
                var details = ex.GetFullExceptionMessage();
                var hyperlink = SidePanelDictionary.SidePanel_Backups;
                var id = ErrorMessageId.WindowServiceFailedToGetInTrayCount;
                MessageDialogService.ShowErrorDialog(caption, error, details, hyperlink, id.ToString(), Window.GetWindow(this));
            });
        }

        private void MCampaigns_OnClick(object sender, RoutedEventArgs e)
        {
            // The returned process object is not used; the call only launches the campaigns
            // address.
            var proc = Process.Start(_campaignsUrl);
        }
    }
}
