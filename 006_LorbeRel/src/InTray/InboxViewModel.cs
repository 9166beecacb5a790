/*
 * Runs an in-tray message list. Each reload asks the orchestrator for one page of conversation
 * summaries that match the message filter, status filter, triage type, sent/scheduled flag and
 * selected user, then builds a typed row view model for each summary. Every reload goes through
 * RefreshConversationListAsync(int). A one-slot semaphore makes reloads run one after another, and
 * the dispatch provider applies list and paging changes. Filter setters, paging and filter
 * commands, and several aggregator and observer events start reloads. Selecting a row fetches its
 * full detail by row kind, and CleanUp removes the subscriptions made by the constructor and
 * InitializeAsync.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using TordeNia.ClinicalSystems;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.FailedMessages;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.InTray;
using TordeNia.Widget.InTray.FailedMessages;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.MyGPService.Repository;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        private readonly IBuddyState _buddyState;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IConversationViewModelFactory<IConversationViewModel, IConversationSummary, ConversationStatusFilter> _conversationViewModelFactory;
        private readonly IConversationViewModelFactory<TriageViewModel, IConversationSummary, TriageStatusFilter> _triageViewModelFactory;
        private readonly IConversationViewModelFactory<FailedMessageViewModel, IConversationSummary, FailedMessageStatusFilter> _failedMessageViewModelFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly IInboxObserver _inboxObserver;
        private readonly IReferenceDataService _referenceDataService;
        private readonly ITemplateRepository _templateRepository;
        private readonly ITordeNiaConnectRepository _connectRepository;
        private readonly IDirectoryLocationProvider _directoryLocationProvider;

        /// <summary>
        /// Starts with one free slot, so only one RefreshConversationListAsync call at a time gets
        /// past WaitAsync. Overlapping triggers queue here instead of clearing and filling
        /// Conversations at the same time.
        /// </summary>
        private readonly SemaphoreSlim _filterLock = new SemaphoreSlim(1);

        private IConversationViewModel _selectedConversation;
        private ConversationFilter _messageFilter;
        private ConversationStatusFilter _conversationStatusFilter;
        private bool _areNewConversationsAvailable;
        
        private int _currentPage;
        private int _pageCount;
        private bool _filteringSelectionEnabled;
        private bool _filteringSelectionAvailable;
        private bool _isUserFilteringAvailable;
        private bool _isPQFilteringAvailable;
        private bool _isDropDownOpen;
        private string _selectedItemText;
        private IUserSearchItem _selectedItem;
        private bool _isTriageAvailable;
        private bool _isFilterPageVisible;
        private bool _isFilterButtonVisible;
        /// <summary>
        /// Compared with the integer value of a newly chosen MessageFilter to decide whether
        /// UpdateStatusAndTriageTypeAvailable also reloads the current page.
        /// </summary>
        private int _messageStatusFilter;
        /// <summary>
        /// Filled once in InitializeAsync from the reference data service, after the first list
        /// load and the observer refresh.
        /// </summary>
        private UsersAndTeamsResponse _userAndTeamsResponse;
        private bool _isLoading;
        private readonly IBuddyLogger _logger;
        private TriageTypeFilter _triageTypeFilter;

        /// <summary>
        /// Cleared and refilled inside a dispatcher call on each successful reload. Rows from
        /// earlier loads are not kept.
        /// </summary>
        public ObservableCollection<IConversationViewModel> Conversations { get; } = new ObservableCollection<IConversationViewModel>();

        public InboxViewModel(IBuddyState buddyState,
            IDispatchProvider dispatchProvider,
            IInTrayOrchestrator orchestrator,
            IConversationViewModelFactory<IConversationViewModel, IConversationSummary, ConversationStatusFilter> conversationViewModelFactory,
            IConversationViewModelFactory<TriageViewModel, IConversationSummary, TriageStatusFilter> triageViewModelFactory,
            IConversationViewModelFactory<FailedMessageViewModel, IConversationSummary, FailedMessageStatusFilter> failedMessageViewModelFactory,
            IReferenceDataService referenceDataService,
            ITemplateRepository templateRepository,
            IBuddyLoggerFactory loggerFactory,
            IEventAggregator eventAggregator,
            IInboxObserver inboxObserver,
            ITordeNiaConnectRepository connectRepository,
            IDirectoryLocationProvider directoryLocationProvider)
        {
            _logger = loggerFactory.GetLoggerFor<InboxViewModel>();
            _buddyState = buddyState;
            _dispatchProvider = dispatchProvider;
            _orchestrator = orchestrator;
            _conversationViewModelFactory = conversationViewModelFactory;
            _triageViewModelFactory = triageViewModelFactory;
            _failedMessageViewModelFactory = failedMessageViewModelFactory;
            _referenceDataService = referenceDataService;
            _templateRepository = templateRepository;
            _eventAggregator = eventAggregator;
            _inboxObserver = inboxObserver;
            _connectRepository = connectRepository;
            _directoryLocationProvider = directoryLocationProvider;
            // Each subscription is keyed on this instance so that CleanUp can remove it by event
            // type alone.
            _eventAggregator.Subscribe<CurrentPatientChangedEvent>(this, OnCurrentPatientChanged);
            _eventAggregator.Subscribe<ClinicalSystemRunningStateChangedEvent>(this, OnClinicalSystemRunningStateChanged);
            _eventAggregator.Subscribe<MessageFilingStatusChangedEvent>(this, OnMessageFilingStatusChanged);
            // A status change recomputes triage availability and, through the default refresh
            // argument, reloads the current page rather than page 1.
            _eventAggregator.Subscribe<ConversationStatusChangedEvent>(this, e =>
            {
                _ = UpdateStatusAndTriageTypeAvailable();
            });

            // Reload tasks are discarded. RefreshConversationListAsync catches and logs its own
            // failures, so nothing is lost unobserved from the list load itself.
            RefreshConversationsCommand = new RelayCommand(_ => _ = RefreshConversationListAsync());
            NextPageCommand = new RelayCommand(_ => MoveToNextPage());
            PreviousPageCommand = new RelayCommand(_ => MoveToPreviousPage());
            ShowFilterWindowCommand = new RelayCommand(_ => ShowFilterWindow());
            HideFilterWindowCommand = new RelayCommand(_ => HideFilterWindow());
            ApplyFiltersCommand = new RelayCommand(_ =>  ApplyFilters());
            ResetCommand = new RelayCommand(ExecuteReset);
            ClearFiltersCommand = new RelayCommand(_ => ClearFilters());
            // Started at construction and exposed as a task. An exception from the observer or
            // reference data calls in InitializeAsync is stored in this task rather than thrown
            // here.
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Set to true before the orchestrator call and back to false when the results are applied
        /// or the reload fails, both through the dispatch provider.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                SetProperty(ref _isLoading, value);
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool FilteringSelectionEnabled
        {
            get => _filteringSelectionEnabled;
            set
            {
                SetProperty(ref _filteringSelectionEnabled, value);
                OnPropertyChanged(nameof(FilteringSelectionEnabled));
            }
        }
        public bool FilteringSelectionAvailable
        {
            get => _filteringSelectionAvailable;
            set
            {
                SetProperty(ref _filteringSelectionAvailable, value);
                OnPropertyChanged(nameof(FilteringSelectionAvailable));
            }
        }
        public bool IsUserFilteringAvailable
        {
            get => _isUserFilteringAvailable;
            set
            {
                SetProperty(ref _isUserFilteringAvailable, value);
                OnPropertyChanged(nameof(IsUserFilteringAvailable));
            }
        }
        public bool IsPQFilteringAvailable
        {
            get => _isPQFilteringAvailable;
            set
            {
                SetProperty(ref _isPQFilteringAvailable, value);
                OnPropertyChanged(nameof(IsPQFilteringAvailable));
            }
        }

        public bool IsTriageAvailable
        {
            get => _isTriageAvailable;
            set
            {
                SetProperty(ref _isTriageAvailable, value);
                OnPropertyChanged(nameof(IsTriageAvailable));
            }
        }

        public Task Initialization { get; }

        /// <summary>
        /// The order matters. The first list load finishes before the observer is refreshed, and
        /// the observer handlers are attached only after that refresh, so observer events raised
        /// earlier do not trigger extra reloads. Users and teams are fetched last and then applied
        /// by RefreshUsersAndTeams.
        /// </summary>
        async Task InitializeAsync()
        {
            await RefreshConversationListAsync();
            await _inboxObserver.RefreshAsync(true);
            _inboxObserver.NewMyReply += InboxObserver_NewMyReply;
            _inboxObserver.UnreadCountChanged += InboxObserver_UnreadCountChanged;
            _userAndTeamsResponse = await _referenceDataService.GetUsersAndTeamsAsync();
            RefreshUsersAndTeams();
        }

        /// <summary>
        /// Read fresh from the shared state on every access.
        /// </summary>
        public bool IsDisabled => _buddyState.IsPaused;
        public bool HideSentAndScheduled { get; set; }
        public IConversationViewModel SelectedConversation
        {
            get => _selectedConversation;
            // The setter does not wait. UpdateSelectedConversationAsync assigns the field before
            // its first await, so the getter returns the new row at once, while the detail load,
            // IsSelected and the change notification follow later.
            set => _ = UpdateSelectedConversationAsync(value);
        }

        public event EventHandler Refreshed;

        /// <summary>
        /// Deselects the previous row, loads detail for the new one according to its type, and
        /// marks it selected only if the field still holds a row after the fetch.
        /// </summary>
        private async Task UpdateSelectedConversationAsync(IConversationViewModel newConversation)
        {
            var currentSelected = _selectedConversation;
            _selectedConversation = null;
            if (currentSelected != null)
            {
                currentSelected.IsSelected = false;
            }
            _selectedConversation = newConversation;

            if (_selectedConversation != null)
            {
                // Triage rows use the triage detail call. GetTriageConversationDetailAsync logs
                // orchestrator failures and returns null, so the catch below mainly sees
                // exceptions from UpdateDetail. Because s is a local, a null result still reaches
                // UpdateDetail on that row.
                if (_selectedConversation is TriageViewModel s)
                {
                    try
                    {
                        s.UpdateDetail(await GetTriageConversationDetailAsync(((TriageViewModel)_selectedConversation).ConversationId));
                        
                    }
                    catch (Exception ex)
                    {
                        ShowError(1042, ex);
                    }
                }
                else
                {
                    try
                    {
                        // A ConversationViewModel with an id is loaded by conversation id. Any
                        // other non-triage row is cast to FailedMessageViewModel and its
                        // ConversationId is sent as an outgoing id. A row of neither type makes
                        // that cast throw, and the catch below logs it as error 1007.
                        if ((_selectedConversation as ConversationViewModel)?.ConversationId != null)
                        {
                            _selectedConversation.UpdateDetail(
                                await GetConversationDetailAsync(((ConversationViewModel)_selectedConversation).ConversationId));
                        }
                        else
                        {
                            _selectedConversation.UpdateDetail(
                                await GetConversationDetailByOutgoingIdAsync(((FailedMessageViewModel)_selectedConversation).ConversationId));
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowError(1007, ex);
                    }
                }
            }
            // The detail helpers set the field to null when the message no longer exists. In that
            // case no row is marked selected.
            if (_selectedConversation != null)
            {
                _selectedConversation.IsSelected = true;
            }
            // Raised only after the detail fetch, not when the setter was called.
            OnPropertyChanged(nameof(SelectedConversation));
        }

        /// <summary>
        /// A null detail is treated as a deleted message. The selection is cleared and the list
        /// reloaded from page 1 before null is returned. Because the reload captures the
        /// already-null selection, it does not reselect the vanished row.
        /// </summary>
        private async Task<IConversation> GetConversationDetailAsync(string conversationId)
        {
            IConversation detail = await _orchestrator.GetConversationDetailAsync(conversationId);
            if (detail == null)
            {
                _logger.Info("Message not found.");
                _selectedConversation = null;
                await RefreshConversationListAsync();
                return null;
            }
            return detail;
        }

        /// <summary>
        /// Same not-found handling as GetConversationDetailAsync, but looks the conversation up by
        /// the outgoing message id that failed-message rows carry.
        /// </summary>
        private async Task<IConversation> GetConversationDetailByOutgoingIdAsync(string outgoingId)
        {
            IConversation detail = await _orchestrator.GetConversationDetailByOutgoingIdAsync(outgoingId);
            if (detail == null)
            {
                _logger.Info("Message not found.");
                _selectedConversation = null;
                await RefreshConversationListAsync();
                return null;
            }
            return detail;
        }

        /// <summary>
        /// Unlike the other two detail helpers, this one also catches orchestrator exceptions, logs
        /// them and returns null. The caller cannot tell a failure from a null result, and on
        /// failure the selection is not cleared and the list is not reloaded.
        /// </summary>
        private async Task<IConversation> GetTriageConversationDetailAsync(string conversationId)
        {
            try
            {
                var detail = await _orchestrator.GetTriageConversationDetailAsync(conversationId);
                if (detail == null)
                {
                    _logger.Info("Message not found.");
                    _selectedConversation = null;
                    await RefreshConversationListAsync();

                    return null;
                }
                return detail;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return null;
            }
        }


        public ConversationStatusFilter ConversationStatusFilter
        {
            get => _conversationStatusFilter;
            set
            {
                // Setting the same value again returns here, so it causes no notification and no
                // reload.
                if (_conversationStatusFilter == value)
                {
                    return;
                }
                // Both notifications are raised before the field changes. The new status then
                // reloads from page 1.
                OnPropertyChanged(nameof(IsFilterButtonVisible));
                OnPropertyChanged(nameof(HideSentAndScheduled));
                _conversationStatusFilter = value;
                OnPropertyChanged(nameof(ConversationStatusFilter));
                _ = RefreshConversationListAsync();
            }
        }
        /// <summary>
        /// Like ConversationStatusFilter, a real change reloads from page 1 and an equal value is
        /// ignored.
        /// </summary>
        public TriageTypeFilter TriageTypeFilter
        {
            get => _triageTypeFilter;
            set
            {
                if (_triageTypeFilter == value)
                {
                    return;
                }
                _triageTypeFilter = value;
                OnPropertyChanged(nameof(TriageTypeFilter));
                _ = RefreshConversationListAsync();
            }
        }

        /// <summary>
        /// No equality check, so every assignment raises a notification.
        /// </summary>
        public bool IsFilterPageVisible
        {
            get => _isFilterPageVisible;
            set
            {
                _isFilterPageVisible = value;
                OnPropertyChanged(nameof(IsFilterPageVisible));
            }
        }
        public bool IsFilterButtonVisible
        {
            get => _isFilterButtonVisible;
            set
            {
                _isFilterButtonVisible = value;
                OnPropertyChanged(nameof(IsFilterButtonVisible));
            }
        }

        /// <summary>
        /// Written from two places: the reload, from the orchestrator's unread count, and the
        /// observer handler, from its own unread count. Whichever runs last decides the value.
        /// </summary>
        public bool AreNewConversationsAvailable
        {
            get => _areNewConversationsAvailable;

            private set
            {
                SetProperty(ref _areNewConversationsAvailable, value);
                
            }
        }

        public int CurrentPage
        {
            get => _currentPage;

            private set { SetProperty(ref _currentPage, value); }
        }

        public int PageCount
        {
            get => _pageCount;

            private set { SetProperty(ref _pageCount, value); }
        }

        /// <summary>
        /// Derived from PageCount, so the reload raises its notification explicitly after the
        /// paging values change.
        /// </summary>
        public bool IsPageNavigationVisible => PageCount > 1;
        public ICommand RefreshConversationsCommand { get; }


        public ICommand ShowFilterWindowCommand { get; }
        public ICommand HideFilterWindowCommand { get; }
        public ICommand ApplyFiltersCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand ClearFiltersCommand { get; }
        public RelayCommand NextPageCommand { get; }
        public RelayCommand PreviousPageCommand { get; }


        public ConversationFilter MessageFilter
        {
            get => _messageFilter;
            set
            {
                if (_messageFilter == value)
                {
                    return;
                }
                _messageFilter = value;
                OnPropertyChanged(nameof(MessageFilter));
                // The triage view publishes TriageInboxOpenedEvent and resets the type filter to
                // All. If the type filter was something else, its setter starts one reload and the
                // call below starts another, and the lock runs them one after the other.
                if (value == ConversationFilter.TriageRequests)
                {
                    IsTriageAvailable = true;
                    _eventAggregator.Publish(new TriageInboxOpenedEvent(this));
                    TriageTypeFilter = TriageTypeFilter.All;
                    _ = RefreshConversationListAsync();
                }
                else
                {
                    UpdateFilterConditions();
                    _ = UpdateStatusAndTriageTypeAvailable((int)value == _messageStatusFilter);
                    IsUserFilteringAvailable = false;
                    IsPQFilteringAvailable = false;
                    _ = RefreshConversationListAsync();
                }
            }
        }

        /// <summary>
        /// With CurrentPage 1 and PageCount 3, next is visible and previous is not. With
        /// CurrentPage 3 and PageCount 3, only previous is visible.
        /// </summary>
        public bool IsNextPageButtonVisible =>  CurrentPage < PageCount;
        public bool IsPreviousPageButtonVisible => CurrentPage > 1;

        /// <summary>
        /// Every filter change and most events come through here, so they always land on page 1.
        /// </summary>
        async Task RefreshConversationListAsync()
        {
            await RefreshConversationListAsync(1);
        }

        async Task RefreshConversationListAsync(int page)
        {
            await _filterLock.WaitAsync();
            try
            {
                _dispatchProvider.Invoke(() =>
                {
                    IsLoading = true;
                });
                // The user filter is the selected item's id only when that item is a UserItem.
                // Otherwise it is null.
                var extendedFilter = new ConversationExtendedFilter { UserIdFilter = (SelectedItem as UserItem)?.Id };
                var results = await _orchestrator.GetConversations(MessageFilter, ConversationStatusFilter, TriageTypeFilter, page, HideSentAndScheduled, extendedFilter);
                // Uses a second orchestrator call and is set off the dispatcher, unlike the list
                // and paging values below.
                AreNewConversationsAvailable = await _orchestrator.UnreadMessageCount() > 0;
                // Captured before the list is rebuilt. Reassigning it afterwards runs the
                // selection path again, which deselects and reselects the same object and fetches
                // its detail anew, even though that object is not one of the new rows.
                var oldSelectedConversation = SelectedConversation;
                _dispatchProvider.Invoke(() =>
                {
                    IsLoading = false;
                    Conversations.Clear();
                    foreach (var result in results.Conversations)
                    {
                        var newConversation = CreateConversationViewModel(result);
                        Conversations.Add(newConversation);
                    }
                    CurrentPage = page;
                    // An empty result with PageCount 0 is stored as 1. CurrentPage 1 then equals
                    // PageCount, so both paging buttons and the navigation area stay hidden.
                    PageCount = results.PageCount > 0 ? results.PageCount : 1;
                    OnPropertyChanged(nameof(IsPageNavigationVisible));
                    OnPropertyChanged(nameof(IsNextPageButtonVisible));
                    OnPropertyChanged(nameof(IsPreviousPageButtonVisible));
                    // Raised only after the new rows and paging values are in place.
                    Refreshed?.Invoke(this, EventArgs.Empty);
                    if (oldSelectedConversation != null)
                    {
                        SelectedConversation = oldSelectedConversation;
                    }
                });
            }
            catch (Exception ex)
            {
                // On failure the existing rows and paging values are left as they were. Only the
                // loading flag is cleared.
                _logger.Error(ex, ex.Message);
                _dispatchProvider.Invoke(() =>
                {
                    IsLoading = false;
                });
            }
            finally
            {
                // Released in finally so that a failed reload never blocks the ones queued behind
                // it.
                _filterLock.Release();
            }
        }
        /// <summary>
        /// Chooses a factory by summary type. For triage items and failed messages, the Closed
        /// status filter maps to Done and every other status maps to Open. Any other summary gets
        /// the inbox status filter unchanged.
        /// </summary>
        IConversationViewModel CreateConversationViewModel(IConversationSummary summary)
        {
            var isClosedList = ConversationStatusFilter == ConversationStatusFilter.Closed;

            switch (summary)
            {
                case TriageItem _:
                    return _triageViewModelFactory.Get(summary, isClosedList ? TriageStatusFilter.Done : TriageStatusFilter.Open);
                case FailedMessage _:
                    return _failedMessageViewModelFactory.Get(summary, isClosedList ? FailedMessageStatusFilter.Done : FailedMessageStatusFilter.Open);
                default:
                    return _conversationViewModelFactory.Get(summary, ConversationStatusFilter);
            }
        }

        /// <summary>
        /// The visibility check is also the bounds check. On page 2 of 2 nothing happens, and on
        /// page 1 of 2 page 2 is loaded.
        /// </summary>
        void MoveToNextPage()
        {
            if (IsNextPageButtonVisible)
            {
                _ = RefreshConversationListAsync(CurrentPage + 1);
            }
        }

        /// <summary>
        /// Only steps back from page 2 or higher, so the page number never goes below 1.
        /// </summary>
        void MoveToPreviousPage()
        {
            if (IsPreviousPageButtonVisible)
            {
                _ = RefreshConversationListAsync(CurrentPage - 1);
            }
        }

        void ShowFilterWindow()
        {
            IsFilterPageVisible = true;
        }

        void HideFilterWindow()
        {
            IsFilterPageVisible = false;
        }

        /// <summary>
        /// Hides the panel and then reloads from page 1 with whatever filters are now set.
        /// </summary>
        void ApplyFilters()
        {
            HideFilterWindow();
            _ = RefreshConversationListAsync();
        }

        /// <summary>
        /// The field is written directly, not through the TriageTypeFilter setter, so the only
        /// reload comes from ApplyFilters.
        /// </summary>
        void ClearFilters()
        {
            Reset();
            _triageTypeFilter = TriageTypeFilter.All;
            OnPropertyChanged(nameof(TriageTypeFilter));
            ApplyFilters();
        }

        /// <summary>
        /// The filter button is hidden only for failed messages. Filter selection is offered only
        /// for all replies and patient questionnaires.
        /// </summary>
        void UpdateFilterConditions()
        {
            IsFilterButtonVisible = MessageFilter != ConversationFilter.FailedMessages;
            FilteringSelectionAvailable = MessageFilter == ConversationFilter.AllReplies || MessageFilter == ConversationFilter.PatientQuestionnaires;
        }

        /// <summary>
        /// Reloads the current page rather than page 1, so a status change seen on page 3 reloads
        /// page 3.
        /// </summary>
        async Task UpdateStatusAndTriageTypeAvailable(bool refresh = true)
        {
            IsTriageAvailable = MessageFilter == ConversationFilter.TriageRequests;

            if (refresh)
            {
                await RefreshConversationListAsync(CurrentPage);
            }
        }

        /// <summary>
        /// Only the current-patient view depends on the patient, so other views ignore this event.
        /// </summary>
        void OnCurrentPatientChanged(CurrentPatientChangedEvent e)
        {
            if (MessageFilter == ConversationFilter.CurrentPatientReplies)
            {
                _ = RefreshConversationListAsync();
            }
        }

        /// <summary>
        /// Does not reload. It asks each existing row to refresh its clinical system state on the
        /// dispatcher.
        /// </summary>
        void OnClinicalSystemRunningStateChanged(ClinicalSystemRunningStateChangedEvent e)
        {
            _dispatchProvider.Invoke(() =>
            {
                foreach (var conversation in Conversations)
                {
                    conversation.RefreshClinicalSystemState();
                }
            });
        }

        /// <summary>
        /// Only the selected conversation is checked. It is updated when one of its messages has
        /// the same id as the filed message.
        /// </summary>
        void OnMessageFilingStatusChanged(MessageFilingStatusChangedEvent e)
        {
            _dispatchProvider.Invoke(() =>
            {
                var conversation = SelectedConversation;
                if (conversation != null && conversation.Messages.Any(m => m.Id == e.Message.Id))
                {
                    conversation.SetMessageFilingStatus(e.Message);
                }
            });
        }

        /// <summary>
        /// Reloads page 1 only while the user is on page 1, or on page 0 before the first load
        /// completes. A user on page 2 or later keeps their page.
        /// </summary>
        void InboxObserver_NewMyReply(object sender, EventArgs e)
        {
            if (CurrentPage <= 1)
            {
                _ = RefreshConversationListAsync();
            }
        }

        /// <summary>
        /// Changes only the new-conversations flag and does not reload the list.
        /// </summary>
        void InboxObserver_UnreadCountChanged(object sender, EventArgs e)
        {
            AreNewConversationsAvailable = _inboxObserver.UnreadCount > 0;
        }

        public System.Windows.Window CreateNativeView()
        {
            // The view and the window share this instance as their data context.
            return new TitleWindow(new InboxView(this) { DataContext = this });
        }

        public void SetView(System.Windows.Window window)
        {
            OwningWindow = window;
        }

        public void UnsetView()
        {
            CleanUp();
        }

        /// <summary>
        /// Removes every aggregator subscription made in the constructor and both observer handlers
        /// attached in InitializeAsync.
        /// </summary>
        public void CleanUp()
        {
            _eventAggregator.Unsubscribe<CurrentPatientChangedEvent>(this);
            _eventAggregator.Unsubscribe<ClinicalSystemRunningStateChangedEvent>(this);
            _eventAggregator.Unsubscribe<MessageFilingStatusChangedEvent>(this);
            _eventAggregator.Unsubscribe<ConversationStatusChangedEvent>(this);
            _inboxObserver.NewMyReply -= InboxObserver_NewMyReply;
            _inboxObserver.UnreadCountChanged -= InboxObserver_UnreadCountChanged;
        }

        /// <summary>
        /// Logs the exception through the dispatch provider.
        /// </summary>
        void ShowError(int errorNo, Exception ex)
        {
            _dispatchProvider.Invoke(() =>
            {
                _logger.Error(ex, ex.Message);
            });
        }
    }
}
