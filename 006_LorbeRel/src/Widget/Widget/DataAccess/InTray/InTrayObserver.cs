using TordeNia.DataAccess.InTray;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using System;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class InTrayObserver : IInTrayObserver
    {
        private readonly ITimer _timer;
        private readonly IInTrayRepository _inTrayRepository;
        private readonly IBuddyLogger _logger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILoggedInTokenProvider _tokenProvider;
        private readonly IEventAggregator _eventAggregator;

        public event EventHandler MyLastOpenConversationChanged;
        public event EventHandler<Exception> ObservingException;

        public string MyLastOpenConversationId { get; private set; }

        public InTrayObserver(IInTrayRepository inTrayRepository, IBuddyLoggerFactory loggerFactory,
            ITimer timer, ISettingsProvider settingsProvider, ILoggedInTokenProvider tokenProvider,
            IEventAggregator eventAggregator)
        {
            _inTrayRepository = inTrayRepository;
            _logger = loggerFactory.GetLoggerFor<InTrayObserver>();
            _timer = timer;
            _settingsProvider = settingsProvider;
            _tokenProvider = tokenProvider;

            eventAggregator.Subscribe<CurrentUserChangedEvent>(this, async arg =>
            {
                await CurrentUserChangedAsync(arg);
            });
        }

        public void Start()
        {
            TimeSpan intrayPollIntervalx = _settingsProvider.GetIntrayPollInterval();

            _timer.Start(TryRefreshAsync, TimeSpan.Zero, intrayPollIntervalx);
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public async Task RefreshAsync()
        {
            var response = await _inTrayRepository.GetConversationsAsync(
                ConversationStatusFilter.OpenOnly,
                PageOperation.LoadNewest,
                3
                );
            var conversation = response.Conversations.FirstOrDefault();

            if (MyLastOpenConversationId != conversation.Id)
            {
                MyLastOpenConversationId = conversation.Id;
                MyLastOpenConversationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task CurrentUserChangedAsync(CurrentUserChangedEvent actionInfo)
        {
            await TryRefreshAsync();
        }

        private async Task TryRefreshAsync()
        {
            if (_tokenProvider.CurrentToken == string.Empty) 
                return;

            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                ObservingException?.Invoke(this, ex);
            }
        }
    }
}
