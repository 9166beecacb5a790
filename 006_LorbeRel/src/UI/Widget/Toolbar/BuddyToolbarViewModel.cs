/*
 * Builds the toolbar drop-down as a fixed list of menu items, each holding a text and a command.
 * Some commands open a tool through its manager, others raise an event for the owning view to
 * handle, and one toggles pinning. The in-tray item shows the sum of the unread counts from the
 * standard and triage observers, and is updated through the dispatcher whenever either count
 * changes. The practice name loads in the background during construction, and Dispose detaches
 * from both observers.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.Maintenance.Events;
using TordeNia.Widget.MyGPService.Repository;

namespace TordeNia.Widget.Toolbar
{
    /// <summary>
    /// The toolbar's drop-down: the user and practice, each tool and web link, and minimise, log off and close
    /// </summary>
    public class BuddyToolbarViewModel : ViewModelBase, IBuddyToolbarViewModel
    {
        private readonly BuddyToolSetManager _toolSetManager;
        private readonly IInboxObserver _inboxObserver;
        private readonly ITriageInboxObserver _triageInboxObserver;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly ITordeNiaConnectRepository _connectRepository;
        private readonly ILoggedInTokenProvider _tokenProvider;
        private readonly IBuddyState _buddyState;
        /// <summary>
        /// This item is kept in its own field so the unread handler can change its text without
        /// searching MenuItems.
        /// </summary>
        private readonly ToolbarMenuItem _inboxItem;
        private string _userName;
        private string _practiceName;

        public BuddyToolbarViewModel(
            BuddyToolSetManager toolSetManager,
            IInboxObserver inboxObserver,
            ITriageInboxObserver triageInboxObserver,
            IDispatchProvider dispatchProvider,
            ISettingsManager settingsManager,
            IEventAggregator eventAggregator,
            ITordeNiaConnectRepository connectRepository,
            ILoggedInTokenProvider tokenProvider,
            IBuddyState buddyState)
        {
            _toolSetManager = toolSetManager;
            _inboxObserver = inboxObserver;
            _triageInboxObserver = triageInboxObserver;
            _dispatchProvider = dispatchProvider;
            _connectRepository = connectRepository;
            _tokenProvider = tokenProvider;
            _buddyState = buddyState;

            // The in-tray text is worked out once here from the current counts; later changes
            // arrive through Observer_UnreadCountChanged.
            _inboxItem = new ToolbarMenuItem(InboxText, Open(_toolSetManager.InboxTool));
            MenuItems = new ObservableCollection<ToolbarMenuItem>
            {
                _inboxItem,
                new ToolbarMenuItem("New message", Open(_toolSetManager.MessagingTool)),
                new ToolbarMenuItem("Video consultation", Open(_toolSetManager.VideoMessagingTool)),
                new ToolbarMenuItem("Clinician email", Open(_toolSetManager.ClinicianEmailTool)),
                new ToolbarMenuItem("Message templates", Open(_toolSetManager.MessageTemplatesTool)),
                new ToolbarMenuItem("Import templates", Open(_toolSetManager.TemplateImportTool)),
                new ToolbarMenuItem("Patient questionnaires", Raise(() => PQViewerRequested)),
                new ToolbarMenuItem("Campaigns", Raise(() => CampaignsRequested)),
                new ToolbarMenuItem("NHS service directory", Raise(() => NHSServiceDirectoryRequested)),
                new ToolbarMenuItem("Patient list", Raise(() => PatientListRequested)),
                new ToolbarMenuItem("Settings", Open(_toolSetManager.SettingsTool)),
                new ToolbarMenuItem("Diagnostics", Open(_toolSetManager.DiagnosticsTool)),
                new ToolbarMenuItem("Help", Raise(() => HelpRequested)),
                new ToolbarMenuItem("Switch account", Open(_toolSetManager.SwitchAccountTool)),
                new ToolbarMenuItem("Pin / unpin", new RelayCommand(_ => TogglePin())),
                new ToolbarMenuItem("Minimise", Raise(() => MinimizeRequested)),
                new ToolbarMenuItem("Log off", Raise(() => LogOffRequested)),
                new ToolbarMenuItem("Close", Raise(() => CloseRequested)),
            };

            // Both observers share one handler because the in-tray text sums both counts.
            _inboxObserver.UnreadCountChanged += Observer_UnreadCountChanged;
            _triageInboxObserver.UnreadCountChanged += Observer_UnreadCountChanged;

            // The task is discarded, but LoadPracticeNameAsync catches every exception inside its
            // try block, so no failure goes unobserved.
            _ = LoadPracticeNameAsync();
        }

        public event EventHandler PQViewerRequested;
        public event EventHandler CampaignsRequested;
        public event EventHandler HelpRequested;
        public event EventHandler MinimizeRequested;
        public event EventHandler LogOffRequested;
        public event EventHandler CloseRequested;
        public event EventHandler PatientListRequested;
        public event EventHandler NHSServiceDirectoryRequested;

        public ObservableCollection<ToolbarMenuItem> MenuItems { get; }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string PracticeName
        {
            get => _practiceName;
            set => SetProperty(ref _practiceName, value);
        }

        private string InboxText
        {
            get
            {
                // With 2 unread in the in-tray and 3 in triage this gives "In-tray (5)"; with 0 it
                // gives "In-tray".
                var unread = _inboxObserver.UnreadCount + _triageInboxObserver.UnreadCount;
                return unread > 0 ? $"In-tray ({unread})" : "In-tray";
            }
        }

        /// <summary>
        /// Detaching matters because each observer keeps a reference to this view model through the
        /// subscribed handler for as long as the subscription lasts.
        /// </summary>
        public void Dispose()
        {
            _inboxObserver.UnreadCountChanged -= Observer_UnreadCountChanged;
            _triageInboxObserver.UnreadCountChanged -= Observer_UnreadCountChanged;
        }

        /// <summary>
        /// Each click opens the tool with a null argument.
        /// </summary>
        private ICommand Open(IBuddyToolManager tool)
        {
            return new RelayCommand(async _ => await tool.OpenAsync(null));
        }

        /// <summary>
        /// The event is read through a Func when the item is clicked. Delegates are immutable, so
        /// passing the event's value directly would capture the subscribers at construction, which
        /// is still null.
        /// </summary>
        private ICommand Raise(Func<EventHandler> handler)
        {
            return new RelayCommand(_ => handler()?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// The pinned state always flips; Topmost is set only when an owning window exists.
        /// </summary>
        private void TogglePin()
        {
            _buddyState.IsPinned = !_buddyState.IsPinned;
            if (OwningWindow != null)
                OwningWindow.Topmost = _buddyState.IsPinned;
        }

        private async Task LoadPracticeNameAsync()
        {
            try
            {
                // The repository call runs on a thread-pool thread with the logged-in token; a
                // null practice info gives a null name.
                var practiceInfo = await Task.Run(() => _connectRepository.GetPracticeInfo(_tokenProvider.LoggedInToken));
                PracticeName = practiceInfo?.PracticeName;
            }
            catch (Exception)
            {
                PracticeName = string.Empty;
            }
        }

        private void Observer_UnreadCountChanged(object sender, EventArgs e)
        {
            // The text change is queued through the dispatch provider instead of being set on the
            // thread that raised the event.
            _dispatchProvider.BeginInvoke(() => _inboxItem.Text = InboxText);
        }

        /// <summary>
        /// One menu row. Text raises change notification so the in-tray count can update the row,
        /// while Command is fixed when the row is created.
        /// </summary>
        public class ToolbarMenuItem : ViewModelBase
        {
            private string _text;

            public ToolbarMenuItem(string text, ICommand command)
            {
                _text = text;
                Command = command;
            }

            public string Text
            {
                get => _text;
                set => SetProperty(ref _text, value);
            }

            public ICommand Command { get; }
        }
    }
}
