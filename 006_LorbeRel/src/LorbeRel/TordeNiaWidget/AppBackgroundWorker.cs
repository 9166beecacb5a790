/*
 * Polls the clinical system state on a background task until cancelled. Start sets the running
 * flag, creates the cancellation source and launches Do_Work, and StopAsync cancels and awaits
 * that task, so Start must run first. Each pass refreshes the state, then sleeps for an interval
 * picked by target system type, fifteen times longer when running out of hours. A failed refresh
 * is logged and polling continues, while an exception escaping the loop ends it and shows a
 * message box.
 */
using TordeNia.Widget;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.TargetSystems;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Common;


namespace TordeNia.Widget
{
    public class AppBackgroundWorker
    {
        private readonly IBuddyState _buddyState;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBuddyLoggerFactory _loggerFactory;
        private readonly IBuddyLogger _logger;
        private readonly ISettingsProvider _settingsProvider;
        private int _emisCycle;
        private int _systmOneCycle;
        private Task _backgroundTask;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Both cycle fields are read once here from the same settings value, so later settings
        /// changes do not alter the poll interval.
        /// </summary>
        public AppBackgroundWorker(IBuddyState buddyState, IEventAggregator eventAggregator, IBuddyLoggerFactory loggerFactory, ISettingsProvider settingsProvider)
        {
            _buddyState = buddyState;
            _eventAggregator = eventAggregator;
            _loggerFactory = loggerFactory;
            _logger = _loggerFactory.GetLoggerFor<AppBackgroundWorker>();
            _settingsProvider = settingsProvider;
            InitializeEmisCycle();
            InitializeSystmOneCycle();
        }

        public void Start()
        {
            _buddyState.IsBuddyRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();

            var cancellationToken = _cancellationTokenSource.Token;

            _backgroundTask = Task.Factory.StartNew(() => Do_Work(cancellationToken), cancellationToken);
        }

        public async Task StopAsync()
        {
            // Cancellation is only checked at the top of the loop, so the await can last through a
            // refresh in progress plus one full sleep.
            _cancellationTokenSource.Cancel();
            await _backgroundTask;
        }

        private void Do_Work(CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _buddyState.IsBuddyRunning = false;
                        return;
                    }

                    try
                    {
                        _buddyState.RefreshClinicalSystemState(true, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "exception in  polling system", "Do_Work");
                        _buddyState.IsBuddyRunning = false;
                    }

                    // With a 5 second setting this sleeps 5000 ms normally and 75000 ms out of
                    // hours. The sleep sits outside the inner try, so an exception from the
                    // interval getter ends the loop.
                    Thread.Sleep(!_buddyState.IsRunningOutOfHours
                        ? ClinicalSystemPollIntervalMs
                        : ClinicalSystemPollIntervalMs * 15);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "exception in do work", "Do_Work");
                // The worker runs off the UI thread, so the message box is shown through the
                // application dispatcher, and Invoke blocks until it is dismissed.
                System.Windows.Application.Current.Dispatcher.Invoke(() => MessageBox.Show(string.Format("{0}:{1}", TordeNia.ClinicalSystems.Tpp.TordeNiaLanguage.StoppedFollowingClinicalSystem, AppConstants.ApplicationName), TordeNia.ClinicalSystems.Tpp.TordeNiaLanguage.ClosingProblems));
            }
        }


       

        /// <summary>
        /// With no system type it falls back to the SystmOne cycle, as do Demo and Illusion. Emis
        /// uses its own cycle, and any other value throws.
        /// </summary>
        private int ClinicalSystemPollIntervalMs
        {
            get
            {
                var clinicalSystemType = _buddyState.TargetSystemType;
                if (clinicalSystemType == null)
                    return _systmOneCycle;
                if (clinicalSystemType != null)
                    switch (clinicalSystemType.Value)
                    {
                        case ClinicalRecordsSystemType.Emis:
                            return _emisCycle;

                        case ClinicalRecordsSystemType.Demo:
                           return _systmOneCycle;
                        case ClinicalRecordsSystemType.SystmOne:
                            return _systmOneCycle;

                        case ClinicalRecordsSystemType.Illusion:
                            return _systmOneCycle;

                    }

                throw new Exception();
            }
        }

        private void InitializeSystmOneCycle()
        {
            // Convert.ToInt32 rounds the millisecond total and throws OverflowException past
            // int.MaxValue, which would fail the constructor.
            _systmOneCycle = Convert.ToInt32(_settingsProvider.ClincalSystemPollInterval.TotalMilliseconds);
        }

        private void InitializeEmisCycle()
        {
            _emisCycle = Convert.ToInt32(_settingsProvider.ClincalSystemPollInterval.TotalMilliseconds);
        }


    }
}
