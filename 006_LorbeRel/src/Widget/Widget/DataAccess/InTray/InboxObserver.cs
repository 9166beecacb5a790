using TordeNia.DataAccess.InTray;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.DataAccess.InTray
{
    /// <summary>
    /// Polls the in-tray on a timer and after a user change. It keeps the latest open conversation
    /// id and unread count, and raises each event only when its value changes.
    /// </summary>
    public class InboxObserver : IInTrayObserver, IInboxObserver
    {
        private readonly ITimer _timer;
        private readonly IInTrayRepository _inTrayRepository;
        private readonly IBuddyLogger _logger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILoggedInTokenProvider _tokenProvider;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until the first unread fetch after construction or Stop, so that fetch never
        /// reports a new reply.
        /// </summary>
        private List<string> _unreadMessageIds;

        public event EventHandler MyLastOpenConversationChanged;
        public event EventHandler<Exception> ObservingException;
        public event EventHandler UnreadCountChanged;
        public event EventHandler NewMyReply;

        public string MyLastOpenConversationId { get; private set; }

        public int UnreadCount { get; private set; }

        public InboxObserver(IInTrayRepository inTrayRepository, IBuddyLoggerFactory loggerFactory,
            ITimer timer, ISettingsProvider settingsProvider, ILoggedInTokenProvider tokenProvider,
            IEventAggregator eventAggregator)
        {
            _inTrayRepository = inTrayRepository;
            _logger = loggerFactory.GetLoggerFor<InboxObserver>();
            _timer = timer;
            _settingsProvider = settingsProvider;
            _tokenProvider = tokenProvider;

            // Refreshes at once for the new user. TryRefreshAsync catches failures, so none escape
            // this handler.
            eventAggregator.Subscribe<CurrentUserChangedEvent>(this, async arg =>
            {
                await CurrentUserChangedAsync(arg);
            });
        }

        public void Start()
        {
            TimeSpan intrayPollInterval = TimeSpan.FromSeconds(_settingsProvider.IntrayPollingIntervalSeconds);

            // No delay before the first poll, then one poll every IntrayPollingIntervalSeconds;
            // for example, 30 gives a poll every 30 s.
            _timer.Set(TryRefreshAsync, TimeSpan.Zero, intrayPollInterval);
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            _unreadMessageIds = null;
        }

        public async Task RefreshAsync()
        {
            var response = await _inTrayRepository.GetAllConversationsAsync(
                ConversationStatusFilter.Open,
                ConversationTypeFilter.All,
                null,
                1
                );
            // Only the first open conversation returned is used. When there are none the id
            // becomes null, and that counts as a change from a non-null id.
            var conversation = response.Conversations.FirstOrDefault();

            if (MyLastOpenConversationId != conversation?.ConversationId)
            {
                MyLastOpenConversationId = conversation?.ConversationId;
                MyLastOpenConversationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Also counts the unread patient replies; a reply not seen at the last refresh raises NewMyReply.
        /// </summary>
        public async Task RefreshAsync(bool notifyNewReply)
        {
            await RefreshAsync();

            var unread = await _inTrayRepository.GetUnreadMessagesAsync();
            // A reply is new when its id was not in the previous list; ids that dropped out do not
            // count. For example, {a,b} then {b,c} is new, but {a,b} then {a} is not.
            var hasNewReply = _unreadMessageIds != null && unread.MessageIds.Except(_unreadMessageIds).Any();
            _unreadMessageIds = unread.MessageIds;

            // The set of ids can change while the count stays the same. NewMyReply is then raised
            // without UnreadCountChanged.
            if (UnreadCount != unread.MessageIds.Count)
            {
                UnreadCount = unread.MessageIds.Count;
                UnreadCountChanged?.Invoke(this, EventArgs.Empty);
            }

            if (hasNewReply && notifyNewReply)
            {
                NewMyReply?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task CurrentUserChangedAsync(CurrentUserChangedEvent actionInfo)
        {
            await TryRefreshAsync();
        }

        private async Task TryRefreshAsync()
        {
            // An empty token means no one is logged in; polling waits for the next tick or user
            // change.
            if (_tokenProvider.LoggedInToken == string.Empty) 
                return;

            try
            {
                // Failures are logged and raised through ObservingException rather than thrown,
                // because the timer and the event handler have no caller to catch them.
                await RefreshAsync(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Empty);
                ObservingException?.Invoke(this, ex);
            }
        }
    }
}
