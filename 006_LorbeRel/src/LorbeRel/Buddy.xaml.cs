/*
 * Runs the widget's main toolbar window. The constructor gives a BuddyToolSetManager one
 * window-building method per tool, plus OpenWindow, which shows each new window and places it next
 * to this one. Tool requests arrive from toolbar events and from event-aggregator messages
 * subscribed in the constructor, and Window_Closed removes those subscriptions and observer
 * handlers again. Inbox and triage observer events become desktop notifications once settings have
 * loaded and notifications are enabled. Log-off shows a pending-saves dialog while the background
 * writer cannot exit, logs the user out, then runs CloseBuddy to clear state and browser profile
 * folders before closing.
 */
using TordeNia.Common;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.BulkOps.TemplateImport;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.Diagnostics;
using TordeNia.Widget.Email;
using TordeNia.Widget.InTray;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.Logon;
using TordeNia.Widget.Logon.Events;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Toolbar;
using TordeNia.Widget.Video;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Launcher;
using TordeNia.Widget.ViewModels.InTray;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TordeNia.ClinicalSystems;
using TordeNia.DataAccess;
using static TordeNia.Widget.AppConstants;

namespace TordeNia.Widget
{
    /// <summary>
    /// Interaction logic for Buddy.xaml
    /// </summary>
    public partial class Buddy : Window
    {
        private readonly IBuddyState _buddyState;
        private DispatcherTimer _closeTimer;
        /// <summary>
        /// Set only while the EditGreetingsAndSignatureEvent subscriber awaits the settings tool.
        /// CreateSettingsWindowAsync reads it to open the settings view filtered to messaging, then
        /// resets it so later settings windows open unfiltered.
        /// </summary>
        private bool _isEditGreetingsAndSignature;

        private readonly IBuddyLoggerFactory _buddyLoggerFactory;
        private readonly IDispatchProvider _dispatchProvider;

        private readonly IBuddyLogger _logger;
        private readonly Func<IInboxViewModel> _inboxViewModelFactory;
        private readonly IImportantTaskRegistry _importantTaskRegistry;
        private readonly ISettingsProvider _settingsProvider;
        private readonly Func<BuddyToolSetManager, IBuddyToolbarViewModel> _buddyToolbarViewModelFactory;
        private readonly Func<ISendMessageViewModel> _sendMessageViewModelFactory;
        private readonly Func<ILogInWindowViewModel> _logInWindowViewModelFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserAccountManager _accountManager;
        private readonly IInboxObserver _inboxObserver;        
        private readonly ITriageInboxObserver _triageInboxObserver;
        private readonly Func<IDiagnosticsViewModel> _diagnosticsViewModelFactory;
        private readonly Func<ISettingsViewModel> _settingsWindowViewModelFactory;
        private readonly Func<IMessageTemplatesViewModel> _messageTemplatesViewModelFactory;
        private readonly Func<ITemplateImportViewModel> _templateImportViewModelFactory;
        private readonly IScaleProvider _scaleProvider;
        private readonly Func<IInitiateVideoConversationViewModel> _initiateVideoConversationViewModelFactory;
        private readonly Func<ISendEmailViewModel> _initiateEmailMessageViewModelFactory;
        private readonly IResourceProvider _resourceProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly ITemplateRepository _templateRepository;
        private readonly IDirectoryLocationProvider _directoryLocationProvider;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;

        /// <summary>
        /// Built in the constructor from the Create methods below and OpenWindow, so tool windows
        /// opened through it come from this class and are placed relative to this window.
        /// </summary>
        private BuddyToolSetManager _buddyToolSetManager;
        
        public Buddy(
            IBuddyState buddyState, 
            IDispatchProvider dispatchProvider, 
            IBuddyLoggerFactory buddyLoggerFactory, 
            Func<IInboxViewModel> inboxViewModelFactory, 
            IImportantTaskRegistry importantTaskRegistry,
            ISettingsProvider settingsProvider,
            IInboxObserver inboxObserver,
            ITriageInboxObserver triageInboxObserver,
            Func<BuddyToolSetManager, IBuddyToolbarViewModel> buddyToolbarViewModelFactory,
            Func<ISendMessageViewModel> sendMessageViewModelFactory, 
            Func<ILogInWindowViewModel> logInWindowViewModelFactory,
            IEventAggregator eventAggregator,
            IUserAccountManager accountManager,
            Func<IDiagnosticsViewModel> diagnosticsViewModelFactory,
            Func<ISettingsViewModel> settingsWindowViewModelFactory,
            Func<IMessageTemplatesViewModel> messageTemplatesViewModelFactory,
            Func<ITemplateImportViewModel> templateImportViewModelFactory,
            IScaleProvider scaleProvider,
            Func<IInitiateVideoConversationViewModel> initiateVideoConversationViewModelFactory,
            Func<ISendEmailViewModel> initiateEmailMessageViewModelFactory,
            IResourceProvider resourceProvider,
            ISettingsManager settingsManager,
            ITemplateRepository templateRepository,
            IDirectoryLocationProvider directoryLocationProvider,
            IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter)
        {
            _buddyState = buddyState;
            _dispatchProvider = dispatchProvider;
            // Hands this window's dispatcher to the shared dispatch provider before anything else
            // runs. Later BeginInvoke calls through the provider, such as those in the
            // notification handlers, then land on this window's UI thread.
            _dispatchProvider.SetDispatcher(Dispatcher);

            _buddyLoggerFactory = buddyLoggerFactory;
            _logger = buddyLoggerFactory.GetLoggerFor<Buddy>();
            _inboxViewModelFactory = inboxViewModelFactory;
            _importantTaskRegistry = importantTaskRegistry;
            _settingsProvider = settingsProvider;
            _buddyToolbarViewModelFactory = buddyToolbarViewModelFactory;
            _sendMessageViewModelFactory = sendMessageViewModelFactory;
            _logInWindowViewModelFactory = logInWindowViewModelFactory;
            _eventAggregator = eventAggregator;
            _accountManager = accountManager;
            _inboxObserver = inboxObserver;
            _triageInboxObserver = triageInboxObserver;

            _diagnosticsViewModelFactory = diagnosticsViewModelFactory;
            _settingsWindowViewModelFactory = settingsWindowViewModelFactory;
            _messageTemplatesViewModelFactory = messageTemplatesViewModelFactory;
            _templateImportViewModelFactory = templateImportViewModelFactory;
            _scaleProvider = scaleProvider;
            _initiateVideoConversationViewModelFactory = initiateVideoConversationViewModelFactory;
            _initiateEmailMessageViewModelFactory = initiateEmailMessageViewModelFactory;
            _resourceProvider = resourceProvider;
            _settingsManager = settingsManager;
            _templateRepository = templateRepository;
            _directoryLocationProvider = directoryLocationProvider;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;

            // Must come before any use of toolbar, a XAML-named element that stays null until
            // InitializeComponent has built the visual tree.
            InitializeComponent();

            // Lets Dispatcher_UnhandledException turn BuddyNonCriticalException failures on this
            // dispatcher into an error dialog instead of leaving them unhandled.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            
            // The creation delegates are passed by position, so their order has to match the
            // BuddyToolSetManager constructor. Swapping two of them would give a tool the wrong
            // window.
            _buddyToolSetManager = new BuddyToolSetManager(
                CreateInboxWindowAsync,
                CreateSendMessageWindowAsync,
                CreateInitiateVideoConversationWindowAsync,
                CreateSendEmailWindowAsync,
                CreateSettingsWindowAsync,
                CreateDiagnosticsWindowAsync,
                CreateSwitchAccoutWindowAsync,
                CreateMessageTemplatesWindowAsync,
                CreateTemplateImportWindowAsync,
                OpenWindow);
            
            // The toolbar view model receives the same tool set manager, so its buttons reach the
            // same tools. Actions that concern this window itself are raised back as the events
            // hooked below.
            var toolbarVM = _buddyToolbarViewModelFactory(_buddyToolSetManager);

            toolbarVM.SetWindow(this);

            toolbarVM.PQViewerRequested += Toolbar_PQViewerRequested;
            toolbarVM.CampaignsRequested += Toolbar_CampaignsRequested;
            toolbarVM.HelpRequested += Toolbar_LinkButtonClicked;
            toolbarVM.MinimizeRequested += Toolbar_MinimiseButtonClicked;
            toolbarVM.LogOffRequested += Toolbar_LogoffClicked;
            toolbarVM.CloseRequested += Toolbar_CloseButtonClicked;
            toolbarVM.NHSServiceDirectoryRequested += Toolbar_NHSServiceDirectoryRequested;
            toolbarVM.PatientListRequested += Toolbar_PatientListRequested;

            toolbar.SetViewModel(toolbarVM);
            toolbar.DragRequested += Toolbar_DragRequested;

            // With no current user, the title becomes an empty string rather than null.
            toolbar.SetTitleText(_buddyState.CurrentUser?.FullName ?? string.Empty);
            toolbar.SetTitleColour(SystemColors.ControlTextBrush);          
                         
            // Every subscription is keyed on this instance, which lets Window_Closed remove each
            // one by type with Unsubscribe(this).
            _eventAggregator.Subscribe<CurrentUserChangedEvent>(this, OnCurrentUserChanged);
            _eventAggregator.Subscribe<CloseWidgetEvent>(this, OnCloseBuddy);
            _eventAggregator.Subscribe<ShowDiagnosticsEvent>(this, async _ => await _buddyToolSetManager.DiagnosticsTool.OpenAsync(null));           
            _eventAggregator.Subscribe<ManageTemplatesEvent>(this, async _ => await _buddyToolSetManager.MessageTemplatesTool.OpenAsync(null));      
            // The flag brackets the await, so a settings window created during OpenAsync opens
            // filtered to messaging. It is also cleared afterwards, so it cannot carry over to a
            // later settings window even if no window was created.
            _eventAggregator.Subscribe<EditGreetingsAndSignatureEvent>(this, async _ =>
            {
                _isEditGreetingsAndSignature = true;
                await _buddyToolSetManager.SettingsTool.OpenAsync(null);
                _isEditGreetingsAndSignature = false;
            });
            _eventAggregator.Subscribe<ShowMessagingWindowEvent>(this, OnShowMessagingWindowEvent);
            _eventAggregator.Subscribe<ShowClinicianEmailWindowEvent>(this, OnShowClinicianEmailWindowEvent);
            _eventAggregator.Subscribe<ShowVideoMessagingWindowEvent>(this, OnShowVideoMessagingWindowEvent);

            _inboxObserver.NewMyReply += InboxObserver_NewMyReply;

            _triageInboxObserver.TriageAssigned += TriageInboxObserver_TriageAssigned;

            // The observers start only after their handlers are attached, so a NewMyReply or
            // TriageAssigned event raised right at start-up still reaches this window.
            _inboxObserver.Start();
            _triageInboxObserver.Start();
        }

        /// <summary>
        /// Turns a triage assignment into a desktop notification. Nothing is published before
        /// settings have loaded or while desktop notifications are off. Otherwise the publish is
        /// queued through the dispatch provider, so subscribers run on this window's dispatcher.
        /// </summary>
        private void TriageInboxObserver_TriageAssigned(object sender, EventArgs e)
        {
            if (!_settingsManager.SettingsLoaded)
                return;
            
            if(_settingsManager.IsDesktopNotificationEnabled)
            {
                _dispatchProvider.BeginInvoke(() =>
                {
                    _eventAggregator.Publish(new UserNotificationEvent(this, _resourceProvider.AssignedTriageText));
                });
            }
        }

        /// <summary>
        /// The returned task is discarded, so the publisher is not held up while the window is
        /// built. The event itself is handed to OpenAsync as the tool's parameter.
        /// </summary>
        private void OnShowVideoMessagingWindowEvent(ShowVideoMessagingWindowEvent e)
        {
            _ = _buddyToolSetManager.VideoMessagingTool.OpenAsync(e);
        }

        /// <summary>
        /// Same fire-and-forget pattern as the video handler, here for the messaging tool.
        /// </summary>
        private void OnShowMessagingWindowEvent(ShowMessagingWindowEvent e)
        {
            _ = _buddyToolSetManager.MessagingTool.OpenAsync(e);
        }

        /// <summary>
        /// Same fire-and-forget pattern, opening the clinician email tool with the event as its
        /// parameter.
        /// </summary>
        private void OnShowClinicianEmailWindowEvent(ShowClinicianEmailWindowEvent e)
        {
            _ = _buddyToolSetManager.ClinicianEmailTool.OpenAsync(e);
        }

        /// <summary>
        /// Mirrors TriageInboxObserver_TriageAssigned, with the same settings guard and queued
        /// publish but the new-message text.
        /// </summary>
        private void InboxObserver_NewMyReply(object sender, EventArgs e)
        {
            if (!_settingsManager.SettingsLoaded)
                return;

            if(_settingsManager.IsDesktopNotificationEnabled)
            {
                _dispatchProvider.BeginInvoke(() =>
                {
                    _eventAggregator.Publish(new UserNotificationEvent(this, _resourceProvider.NewMessageText));
                });
            }
        }

        /// <summary>
        /// Raised only from CloseBuddy, after the current user has been cleared and before the
        /// window closes.
        /// </summary>
        public event EventHandler<EventArgs> BuddyUserLogoff;

        /// <summary>
        /// Dispatcher.Invoke blocks the publishing thread until the title is refreshed. The toolbar
        /// is therefore only touched on this window's UI thread, whichever thread published the
        /// event.
        /// </summary>
        private void OnCurrentUserChanged(CurrentUserChangedEvent e)
        {
            Dispatcher.Invoke(UpdateBuddyUser);
        }

        private void UpdateBuddyUser()
        {
            toolbar.SetTitleText(_buddyState.CurrentUser?.FullName ?? string.Empty);
            toolbar.SetTitleColour(SystemColors.ControlTextBrush);
        }

        /// <summary>
        /// Builds the account picker. The log-in view model is put in PickAccount mode, and the
        /// window closes itself when the view model raises Finished. The method contains no await,
        /// so the task it returns has already completed.
        /// </summary>
        private async Task<Window> CreateSwitchAccoutWindowAsync(object parameters = null)
        {
            var logonWindow = new LogInWindowView();
            var logOnViewModel = _logInWindowViewModelFactory();
            logonWindow.SetViewModel(logOnViewModel);
            logOnViewModel.LoginMode = LogInMode.PickAccount;

            var window = new TitleWindow(logonWindow);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            logOnViewModel.SetWindow(window);

            logOnViewModel.Finished += (s, args) => window.Close();

            return window;
        }

        private void OnCloseBuddy(CloseWidgetEvent actionInfo)
        {
            CloseBuddy();
        }

        /// <summary>
        /// The order of steps matters. The inbox observer stops first so no new-reply notification
        /// fires mid-teardown. The user is cleared before BuddyUserLogoff fires, so handlers see
        /// the logged-off state, and Close runs last.
        /// </summary>
        private void CloseBuddy()
        {
            _inboxObserver.Stop();

            _buddyState.ClearCurrentUser();

            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = BuddyUserLogoff;
            handler?.Invoke(this, EventArgs.Empty);

            try
            {
                // Each subdirectory of the browser profiles folder is deleted recursively, while
                // files lying directly in the folder are kept. Any failure, such as a locked file,
                // is swallowed so that Close below still runs.
                var path = _directoryLocationProvider.WebBrowserProfilesFolder;

                if (Directory.Exists(path))
                    new DirectoryInfo(path).GetDirectories().ToList().ForEach(d => d.Delete(true));
            }
            catch
            {
            }

            Close();
        }

        /// <summary>
        /// While the background writer still has saves pending, a modal PendingSaveOperationsWindow
        /// is shown, and log-off runs from its Closed handler however that window is closed.
        /// Otherwise log-off runs at once.
        /// </summary>
        private async void Toolbar_LogoffClicked(object sender, EventArgs e)
        {
            if (!_clinicalSystemBackgroundWriter.CanExit)
            {
                var window = new PendingSaveOperationsWindow(_clinicalSystemBackgroundWriter);

                window.Closed += (object s, System.EventArgs args) => { ProcessLogOff(); };
                window.ShowDialog();
            }
            else
            {
                ProcessLogOff();
            }
        }

        /// <summary>
        /// The wait cursor covers both the log-out call and CloseBuddy. The arrow is restored only
        /// after the window has already been asked to close.
        /// </summary>
        private async void ProcessLogOff()
        {
            Cursor = Cursors.Wait;
            await _accountManager.TryCurrentUserLogOutAsync();
            CloseBuddy();
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Because the flag is read and reset here, only the first settings window created after
        /// EditGreetingsAndSignatureEvent opens on the messaging filter.
        /// </summary>
        private async Task<Window> CreateSettingsWindowAsync(object parameters = null)
        {
            var settingsView = new SettingsView();
            
            settingsView.SetViewModel(_settingsWindowViewModelFactory());

            if (_isEditGreetingsAndSignature)
            {
                (settingsView.ViewModel as ISettingsViewModel).SettingsFilter = SettingsFilter.Messaging;
                _isEditGreetingsAndSignature = false;
            }

            var window = new TitleWindow(settingsView);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            (settingsView.ViewModel as ViewModelBase).SetWindow(window);

            return window;
        }
             
        private async Task<Window> CreateDiagnosticsWindowAsync(object parameters = null)
        {
            var diagnosticsView = new DiagnosticsView();

            var diagnosticsViewModel = _diagnosticsViewModelFactory();
            diagnosticsView.SetViewModel(diagnosticsViewModel);

            var window = new TitleWindow(diagnosticsView);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            diagnosticsViewModel.SetWindow(window);

            return window;
        }

        /// <summary>
        /// The inbox view model builds its own view. The cast requires that view to be a
        /// TitleWindow and throws InvalidCastException otherwise.
        /// </summary>
        private async Task<Window> CreateInboxWindowAsync(object parameters = null)
        {
            var window = (TitleWindow)_inboxViewModelFactory().CreateNativeView();

            window.SetWindowTitle(AppConstants.ApplicationName);

            return window;
        }

        /// <summary>
        /// InitializeAsync always runs before Prepopulate. If parameters is non-null but not a
        /// ShowMessagingWindowEvent, the as-cast yields null and Prepopulate is still called, with
        /// every argument null.
        /// </summary>
        private async Task<Window> CreateSendMessageWindowAsync(object parameters = null)
        {
            var showMessagingWindowEvent = parameters as ShowMessagingWindowEvent;
            var sendMessageViewModel = _sendMessageViewModelFactory();

            await sendMessageViewModel.InitializeAsync();

            if (parameters != null)
            {
                await sendMessageViewModel.Prepopulate(showMessagingWindowEvent?.ConversationId,
                    showMessagingWindowEvent?.PatientName,
                    showMessagingWindowEvent?.Subject,
                    showMessagingWindowEvent?.MessageType,
                    showMessagingWindowEvent?.IsReply,
                    showMessagingWindowEvent?.ReplyCount,
                    showMessagingWindowEvent?.ConversationSelfbook);
            }

            var window = new SlimWindow(new SendMessageView(sendMessageViewModel));
            window.SetWindowTitle(sendMessageViewModel.WindowTitle);

            // Keeps the caption in step whenever the view model raises WindowTitleChanged after
            // this point.
            sendMessageViewModel.WindowTitleChanged += (s, args) => window.SetWindowTitle(sendMessageViewModel.WindowTitle);

            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;

            sendMessageViewModel.SetWindow(window);

            // CleanUp runs once the window has closed, whichever route closed it.
            window.Closed += (s, args) => sendMessageViewModel.CleanUp();

            return window;
        }

        /// <summary>
        /// Unlike the message and email windows, this window is created and bound before
        /// Prepopulate runs, and there is no InitializeAsync call. A missing MsgType becomes an
        /// empty string, while the other fields may be passed as null.
        /// </summary>
        private async Task<Window> CreateInitiateVideoConversationWindowAsync(object parameters = null)
        {
            var conversationViewmModel = _initiateVideoConversationViewModelFactory();
            var window = new SlimWindow(new InitiateVideoConversationView(conversationViewmModel));
            window.SetWindowTitle(AppConstants.ApplicationName);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;
            conversationViewmModel.SetWindow(window);
            
            if (parameters != null)
            {
                var showVideoMessagingWindowEvent = parameters as ShowVideoMessagingWindowEvent;

                await conversationViewmModel.Prepopulate(showVideoMessagingWindowEvent?.ConversationMO, 
                    showVideoMessagingWindowEvent?.ConversationOld, 
                    showVideoMessagingWindowEvent?.Reply, 
                    showVideoMessagingWindowEvent?.MsgType ?? string.Empty);
            }

            window.Closed += (s, args) => conversationViewmModel.CleanUp();

            return window;
        }

        /// <summary>
        /// Follows the same order as CreateSendMessageWindowAsync: initialise, prepopulate only
        /// when parameters is non-null, then build the window, track title changes and clean up on
        /// close.
        /// </summary>
        private async Task<Window> CreateSendEmailWindowAsync(object parameters = null)
        {
            var emailViewModel = _initiateEmailMessageViewModelFactory();
            var showClinicianEmailWindowEvent = parameters as ShowClinicianEmailWindowEvent;

            await emailViewModel.InitializeAsync();

            if (parameters != null)
            {
                await emailViewModel.Prepopulate(showClinicianEmailWindowEvent?.EmailId,
                    showClinicianEmailWindowEvent?.RecipientName,
                    showClinicianEmailWindowEvent?.EmailAddress,
                    showClinicianEmailWindowEvent?.BriefResponse,
                    showClinicianEmailWindowEvent?.ConversationId);
            }

            var window = new SlimWindow(new SendEmailView(emailViewModel));
            window.SetWindowTitle(emailViewModel.WindowTitle);

            emailViewModel.WindowTitleChanged += (s, args) => window.SetWindowTitle(emailViewModel.WindowTitle);

            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;
            
            emailViewModel.SetWindow(window);
            
            window.Closed += (s, args) => emailViewModel.CleanUp();

            return window;
        }

        private async Task<Window> CreateTemplateImportWindowAsync(object parameters = null)
        {
            var viewModel = _templateImportViewModelFactory();

            var templateImportView = new TemplateImportView();
            templateImportView.SetViewModel(viewModel);

            var window = new TitleWindow(templateImportView);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            viewModel.SetWindow(window);

            // The variable is declared before it is assigned so the lambda can later detach itself
            // by reference.
            CancelEventHandler closingHandler = null;
            closingHandler = async (sender, e) =>
            {
                // Closing is cancelled up front because the handler returns to WPF at its first
                // await, before the clear-down result is known. The window is closed again later
                // only if clear-down succeeds.
                e.Cancel = true;

                var wasContentClearedDown = await viewModel.ClearDownPendingDataAsync();

                if (wasContentClearedDown)
                {
                    // Detaching first keeps the second Close from re-entering this handler and
                    // cancelling itself again.
                    window.Closing -= closingHandler;

                    var closedCallback = new Action(() => window.Close());

                    // Deferring Close through the dispatcher at Render priority keeps it out of
                    // the current Closing call. This matters when ClearDownPendingDataAsync
                    // completes synchronously, because WPF rejects Close while a window is already
                    // closing.
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, closedCallback);
                }
                else
                {
                    // Clear-down returned false, so the window stays open and is brought to the
                    // front.
                    window.Activate();
                }
            };
            window.Closing += closingHandler;

            return window;
        }

        /// <summary>
        /// Uses the same close protocol as CreateTemplateImportWindowAsync. Closing is cancelled
        /// and pending data is cleared down asynchronously; only on success is the handler detached
        /// and Close re-issued through the dispatcher.
        /// </summary>
        private async Task<Window> CreateMessageTemplatesWindowAsync(object parameters = null)
        {
            var messageTemplateViewModel = _messageTemplatesViewModelFactory();

            var messageTemplatesView = new MessageTemplatesView();
            messageTemplatesView.SetViewModel(messageTemplateViewModel);

            var window = new TitleWindow(messageTemplatesView);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            messageTemplateViewModel.SetWindow(window);

            CancelEventHandler closingHandler = null;
            closingHandler = async (sender, e) =>
            {
                e.Cancel = true;

                var wasContentClearedDown = await messageTemplateViewModel.ClearDownPendingDataAsync();

                if (wasContentClearedDown)
                {
                    window.Closing -= closingHandler;

                    var closedCallback = new Action(() => window.Close());

                    Dispatcher.BeginInvoke(DispatcherPriority.Render, closedCallback);
                }
                else
                {
                    window.Activate();
                }
            };
            window.Closing += closingHandler;

            return window;
        }
              
        /// <summary>
        /// Shows a newly created tool window on the working area of this window's screen. It
        /// prefers a spot below this window with the right edges aligned, then keeps the window's
        /// scale in line with whichever screen it is moved to.
        /// </summary>
        private void OpenWindow(Window newWindow)
        {            
            var screen = this.ScreenFor();

            // Sort out the Window scaling factors before Render time because they are
            // needed for vertical positioning calculations
            var scaleFactor = _scaleProvider.GetScale(screen).GetValueOrDefault(Buddy_Default_Scale_Factor);
            // Any window passed here has to derive from BuddyWindowBase, otherwise this cast
            // throws.
            var window = (BuddyWindowBase)newWindow;
            window.Scale = scaleFactor;

            var screenRectangle = screen.WorkingArea;
            // The window is shown before it is placed so that ActualWidth and ActualHeight hold
            // laid-out values rather than zero.
            newWindow.Show();

            // Worked example at scale 1 with gap 10: Top 100 and ActualHeight 40 give topBelow
            // 150. A 300-high window fits below if 450 is within the working-area Bottom.
            // Otherwise topAbove is 100 - 300 - 10 = -210, which lies above a screen top of 0, so
            // the window falls back to 150 anyway.
            var gap = Buddy_Window_Offset * scaleFactor;
            var topBelow = this.Top + this.ActualHeight + gap;
            if (topBelow + (newWindow.ActualHeight * scaleFactor) <= screenRectangle.Bottom)
                // Aligns window underneath buddy
                newWindow.Top = topBelow;
            else
            {
                var topAbove = this.Top - (newWindow.ActualHeight * scaleFactor) - gap;
                newWindow.Top = topAbove >= screenRectangle.Top ? topAbove : topBelow;
            }
            // The new window's right edge is aligned with this window's right edge, inset by gap.
            // If that would start left of the working area, the window is instead placed at this
            // Left plus gap. Example: Left 50, ActualWidth 200 and a 400-wide window at scale 1
            // give 50 - 400 + 200 = -150, below a Left of 0, so it goes at 50 + gap.
            if (this.Left - (newWindow.ActualWidth * scaleFactor) + this.ActualWidth <
                        screenRectangle.Left)
                newWindow.Left = this.Left + gap;
            else
            {
                newWindow.Left = this.Left - (newWindow.ActualWidth * scaleFactor) + this.ActualWidth - gap;
            }

            // Each move starts a long-running task whose only work is a synchronous
            // Dispatcher.Invoke back onto the UI thread. There the scale is recomputed for the
            // window's current screen, falling back to Buddy_Default_Scale_Factor when GetScale
            // returns null.
            newWindow.LocationChanged += (s, args) => 
            {
                new Task(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        double? scale = _scaleProvider.GetScale(window.ScreenFor()).GetValueOrDefault(Buddy_Default_Scale_Factor);
                        window.Scale = scale;
                        return scale;
                    });
                }, TaskCreationOptions.LongRunning).Start();
            };
        }

        /// <summary>
        /// Minimising from the toolbar always unpins the window. Window_StateChanged leaves the pin
        /// alone on minimise, so the toolbar route clears it here.
        /// </summary>
        private void Toolbar_MinimiseButtonClicked(object sender, EventArgs e)
        {
            _buddyState.IsPinned = false;
            WindowState = WindowState.Minimized;
        }
       
        /// <summary>
        /// The viewer opens only when the repository returns a non-blank root URL, with
        /// Buddy_Remote_Url_PqViewer appended. A blank or whitespace root shows an error dialog
        /// instead.
        /// </summary>
        private async void Toolbar_PQViewerRequested(object sender, EventArgs e)
        {
            var pqResult = await _templateRepository.GetPqViewerRootAsync();
            if (!string.IsNullOrWhiteSpace(pqResult.PqViewerRootUrl))
            {
                Process.Start(string.Concat(pqResult.PqViewerRootUrl, Buddy_Remote_Url_PqViewer));
            }
            else
            {
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, Buddy_PqViewer_Could_Not_Be_Opened, Buddy_PqViewer_Could_Not_Be_Opened, Buddy_PqViewer_Caption, this);
            }
        }

        /// <summary>
        /// Process.Start is not wrapped in a try here, so a failure is not caught in this handler
        /// and reaches the dispatcher's unhandled-exception path.
        /// </summary>
        private void Toolbar_CampaignsRequested(object sender, EventArgs e)
        {
            var ps = Process.Start(_settingsProvider.CampaignsUrl);
        }

        /// <summary>
        /// A failure to start the help URL is shown as an error dialog carrying the exception
        /// message instead of propagating.
        /// </summary>
        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var ps = Process.Start(_settingsProvider.BuddyHelpUrl);
            }
            catch(Exception ex)
            {
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, 
                    Buddy_Button_NHS_Service_Directory_Could_Not_Processed, 
                    ex.Message, 
                    string.Empty, 
                    Error,
                    this);
            }            
        }

        /// <summary>
        /// Publishes WidgetClosedEvent while the window is still open, then closes it. Unlike
        /// CloseBuddy, this leaves the current user set and does not raise BuddyUserLogoff.
        /// </summary>
        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            _eventAggregator.Publish(new WidgetClosedEvent(this));

            this.Close();
        }

        /// <summary>
        /// Appends Buddy_Remote_Url_Patient_List to the settings manager's patient list URL. Errors
        /// are reported in a dialog, as with the other link buttons.
        /// </summary>
        private void Toolbar_PatientListRequested(object sender, EventArgs e)
        {            
            try
            {
                var ps = Process.Start(string.Concat(_settingsManager.PatientListUrl, Buddy_Remote_Url_Patient_List));
                
            }
            catch (Exception ex)
            {
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName,
                    Buddy_Button_NHS_Service_Directory_Could_Not_Processed,
                    ex.Message,
                    string.Empty,
                    Error,
                    this);
            }
        }

        private void Toolbar_NHSServiceDirectoryRequested(object sender, EventArgs e)
        {
            try
            {
                var ps = Process.Start(_settingsProvider.NHSServiceFinderUrl);
            }
            catch (Exception ex)
            {
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName,
                    Buddy_Button_NHS_Service_Directory_Could_Not_Processed,
                    ex.Message,
                    string.Empty,
                    Error,
                    this);
            }
        }

        /// <summary>
        /// Stops the widget in two phases. The window hides at once, and on the first timer tick
        /// CloseTimer_TickAsync awaits the important tasks before closing. Each call creates a
        /// fresh timer in _closeTimer.
        /// </summary>
        public void ProcessStopRequest()
        {           
            _closeTimer = new DispatcherTimer();

            _closeTimer.Tick += async (s, args) => { await CloseTimer_TickAsync(); };
            _closeTimer.Interval = TimeSpan.FromMilliseconds(Buddy_Timer_Close_Tick_Length_ms);
                                          
            _closeTimer.Start();

            this.Hide();
        }

        private async Task CloseTimer_TickAsync()
        {
            // Stopping the timer first keeps the close to a single tick, even when the await below
            // takes longer than the interval.
            _closeTimer.Stop();
            Cursor = Cursors.Wait;
            await CompleteTasksAsync();
            this.Close();
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Restores Normal state on load, then applies the saved position, which SetWindowPos
        /// checks against the primary screen.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            SetWindowPos();
        }

        /// <summary>
        /// Places the window Buddy_Default_Location_Width in from the primary screen's right edge,
        /// saves that as the new position and reapplies it through SetWindowPos.
        /// </summary>
        private void SetToDefaultLocation()
        {
            Properties.Settings.Default.BuddyLeft = SystemParameters.PrimaryScreenWidth - (Width + Buddy_Default_Location_Width);
            Properties.Settings.Default.BuddyTop = Buddy_Default_Top_Width;
            Properties.Settings.Default.Save();
            SetWindowPos();
        }

        /// <summary>
        /// Only upper bounds are checked, against the primary screen size. On a 1920-wide screen a
        /// saved Left of 1500 is used, while 2000 triggers the default; negative values pass. The
        /// defaults written by SetToDefaultLocation are applied by the recursive call when they
        /// pass these same checks.
        /// </summary>
        private void SetWindowPos()
        {
            if (Properties.Settings.Default.BuddyLeft < SystemParameters.PrimaryScreenWidth)
            {
                if (Properties.Settings.Default.BuddyTop < SystemParameters.PrimaryScreenHeight)
                {
                    Top = Properties.Settings.Default.BuddyTop;
                    Left = Properties.Settings.Default.BuddyLeft;
                    return;
                }
            }
            SetToDefaultLocation();
        }

        /// <summary>
        /// DragMove returns only when the mouse button is released, so the position saved
        /// afterwards is the final drop location.
        /// </summary>
        private void Toolbar_DragRequested(object sender, EventArgs e)
        {
            DragMove();
            Properties.Settings.Default.BuddyLeft = Left;
            Properties.Settings.Default.BuddyTop = Top;
            Properties.Settings.Default.Save();
        }
        
        /// <summary>
        /// When the window leaves the minimised state while pinned, it stays pinned only if it
        /// becomes maximised; restoring to Normal unpins it. An unpinned window is never re-pinned
        /// here.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                if (_buddyState.IsPinned)
                    _buddyState.IsPinned = WindowState == WindowState.Maximized;
            }               
        }

        /// <summary>
        /// Delegates to the important-task registry and is called only from CloseTimer_TickAsync.
        /// </summary>
        private async Task CompleteTasksAsync()
        {
            await _importantTaskRegistry.CompleteTasksAsync();
        }

        /// <summary>
        /// Handles only exceptions in which PromoteOrInPromoteChain finds a
        /// BuddyNonCriticalException. Those are logged and shown with their ExceptionGuid as trace
        /// information, so the reference the user sees matches the log entry. Any other exception
        /// is left unhandled.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var nonCriticalException = e.Exception.PromoteOrInPromoteChain<BuddyNonCriticalException>();
            if (nonCriticalException != null)
            {
                _logger.Error(nonCriticalException, nonCriticalException.ExceptionDetailingMessage +
                    $" ({Error} {nonCriticalException.ExceptionGuid})");

                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName,
                    Error_Buddy_Widget_Encountered_Exception,
                    nonCriticalException.ExceptionDetailingMessage,
                    Error_Buddy_Trace_Information + nonCriticalException.ExceptionGuid,
                    Error,
                    this);
                
                // Mark the exception as handled so that the CurrentDispatcher_UnhandledException handler knows not to bother
                // us...
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reverses the constructor's wiring. Every aggregator subscription and both observer
        /// handlers are removed and the triage observer is stopped; the inbox observer's Stop
        /// happens in CloseBuddy.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _eventAggregator.Unsubscribe<CurrentUserChangedEvent>(this);
            _eventAggregator.Unsubscribe<CloseWidgetEvent>(this);
            _eventAggregator.Unsubscribe<ShowDiagnosticsEvent>(this);
            _eventAggregator.Unsubscribe<ManageTemplatesEvent>(this);
            _eventAggregator.Unsubscribe<EditGreetingsAndSignatureEvent>(this);
            _eventAggregator.Unsubscribe<ShowMessagingWindowEvent>(this);
            _eventAggregator.Unsubscribe<ShowClinicianEmailWindowEvent>(this);
            _eventAggregator.Unsubscribe<ShowVideoMessagingWindowEvent>(this);

            _inboxObserver.NewMyReply -= InboxObserver_NewMyReply;
            _triageInboxObserver.TriageAssigned -= TriageInboxObserver_TriageAssigned;
            _triageInboxObserver.Stop();
        }
    }
}
