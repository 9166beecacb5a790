using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.MyGPService.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TordeNia.Widget.InTray.Triage;

public class TriageInboxObserver : ITriageInboxObserver
{
    private readonly ITimer _timer;
    private readonly IInTrayTriageRepository _inTrayTriageRepository;
    private readonly ITordeNiaConnectRepository _connectRepository;
    private readonly IBuddyLogger _logger;
    private readonly ILoggedInTokenProvider _tokenProvider;
    private bool _isRefreshing;
    private int _unreadCount;
    private List<string> _notifiedConversations;
    private bool _hasRun;

    public TriageInboxObserver(
        IInTrayTriageRepository inTrayTriageRepository,
        ITordeNiaConnectRepository connectRepository,
        IBuddyLoggerFactory loggerFactory,
        ITimer timer,
        ILoggedInTokenProvider tokenProvider,
        IEventAggregator eventAggregator)
    {
        _inTrayTriageRepository = inTrayTriageRepository;
        _connectRepository = connectRepository;
        _logger = loggerFactory.GetLoggerFor<TriageInboxObserver>();
        _timer = timer;
        _tokenProvider = tokenProvider;

        eventAggregator.Subscribe<CurrentUserChangedEvent>(
            this,
            async arg => await CurrentUserChangedAsync(arg)
        );
        eventAggregator.Subscribe<TriageInboxOpenedEvent>(
            this,
            async _ => await TriageInboxOpenedAsync()
        );
    }

    public int UnreadCount => _unreadCount;

    public event EventHandler UnreadCountChanged;
    public event EventHandler TriageAssigned;
    public event EventHandler<Exception> ObservingException;

    public void Start()
    {
        var refreshInterval = TimeSpan.FromMinutes(_connectRepository.GetTriageInboxRefreshIntervalMinutes(_tokenProvider));
        _notifiedConversations = new List<string>();
        _hasRun = false;
        // A zero due time makes the first refresh run at once.
        _timer.Set(TryRefreshAsync, TimeSpan.Zero, refreshInterval);
        _timer.Start();
    }

    public void Stop()
    {
        _hasRun = false;
        _timer.Stop();
    }

    public async Task RefreshAsync(bool notifyNewReply)
    {
        var response = await _inTrayTriageRepository.GetTriageRequestsAsync(
            TriageStatusFilter.Open,
            TriageScopeFilter.Unassigned,
            TriageTypeFilter.All,
            0,
            false
        );
        var hasNewConversation = false;
        // The key joins the conversation id with the latest message's ticks. A conversation seen
        // as "A_100" that gets a new reply becomes "A_200" and counts as unread again.
        var newItems = response.Conversations.Select(s => $"{s.ConversationId}_{s.RecentMessageDateTime.Ticks}");
        foreach (var item in newItems)
        {
            if (!_notifiedConversations.Contains(item))
            {
                _unreadCount++;
                hasNewConversation = true;
            }
        }

        // The list is replaced, not merged. A conversation that leaves the unassigned list and
        // later returns is counted again.
        _notifiedConversations = response.Conversations
            .Select(s => $"{s.ConversationId}_{s.RecentMessageDateTime.Ticks}")
            .ToList();

        // No events are raised on the baseline run, so start-up gives no notification.
        if (hasNewConversation && _hasRun)
        {
            UnreadCountChanged?.Invoke(this, EventArgs.Empty);
            TriageAssigned?.Invoke(this, EventArgs.Empty);
        }

        // The first refresh after Start only records a baseline: whatever is already open is not
        // counted as unread.
        if(!_hasRun) _unreadCount = 0;

        _hasRun = true;
    }

    private async Task CurrentUserChangedAsync(CurrentUserChangedEvent actionInfo)
    {
        await TryRefreshAsync();
    }

    private async Task TriageInboxOpenedAsync()
    {
        // The remembered keys are kept, so conversations already seen are not counted again after
        // the inbox is opened.
        _unreadCount = 0;
        UnreadCountChanged?.Invoke(this, EventArgs.Empty);
    }

    private async Task TryRefreshAsync()
    {
        // Both timer ticks and user changes come through here. The flag skips a refresh while
        // another is still running.
        if (_isRefreshing) return;
        if (_tokenProvider.LoggedInToken == string.Empty) return;
        _isRefreshing = true;
        try
        {
            await RefreshAsync(true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "", "");
            ObservingException?.Invoke(this, ex);
        }
        finally
        {
            // The flag is cleared even after a failure, so later ticks still refresh.
            _isRefreshing = false;
        }
    }
}
