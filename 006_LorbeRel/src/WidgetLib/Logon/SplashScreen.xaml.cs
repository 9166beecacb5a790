/*
 * Shows a splash window that keeps running a version check until it can close. The constructor
 * starts a BackgroundWorker that records StartTime and arms a one-shot timer. Each tick stops the
 * timer, may reveal the welcome text and calls GetVersionCheckOutcome. An Ok outcome closes the
 * window with DialogResult true, a disabled version closes it with false, and any other outcome
 * restarts the timer for another try. The close button pauses the timer while a quit prompt is
 * open, and UI changes are queued through Dispatcher.BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using TordeNia.Common;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.Widget.Logon
{
    public partial class SplashScreen
    {
        private readonly BackgroundWorker backgroundWorker;
        private readonly ITimer _startTimer;
        /// <summary>
        /// Set when the worker arms the timer, and the reveal delay is measured from it.
        /// </summary>
        private DateTime StartTime;
        /// <summary>
        /// Cycles through 1 to 4, one step per tick.
        /// </summary>
        private int counter;
        /// <summary>
        /// Hashed on every version check, and the hex digest is passed to VersionCheck2.
        /// </summary>
        private string input;
        private readonly IBuddyLogger _logger;
        private readonly ISettingsManager _settingsManager;

        public SplashScreen(IBuddyLoggerFactory buddyLoggerFactory, ISettingsManager settingsManager, ITimer timer)
        {
            // The logger is requested for the WPF System.Windows.SplashScreen type rather than for
            // this class.
            _logger = buddyLoggerFactory.GetLoggerFor<System.Windows.SplashScreen>();
            _settingsManager = settingsManager;
            _startTimer = timer;
            this.InitializeComponent();

            input = "63303A0B096A21754B58384D675A31787E4A247930523C5774353** oh settings manager! what I would give for one of you...";

            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.DoWork += this.BackgroundWorker_DoWork;
            // The timer is armed on a worker thread, and the constructor returns without waiting
            // for it.
            this.backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            StartTime = DateTime.Now;
            // A due time from the constant with an infinite period makes the timer fire once, so
            // each tick has to restart it explicitly.
            _startTimer.Set(OnStartTimerTick, TimeSpan.FromMilliseconds(Constants.SplashScreenDisplayIntervalInMilliseconds), Timeout.InfiniteTimeSpan);
            _startTimer.Start();
        }

        /// <summary>
        /// The timer is stopped first so that a tick cannot close the window while the quit prompt
        /// is open.
        /// </summary>
        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            // Check to see if the user wants to quit out
            _startTimer.Stop();

            yesCancelWindow yesCancelWindow = new yesCancelWindow(this);
            yesCancelWindow.SetMessage(string.Format("Quit?", AppConstants.ApplicationName, "GP Buddy will quit ... is this your desired action?"));
            yesCancelWindow.AddCancelButton(true);
            yesCancelWindow.Owner = this;
            bool? result = yesCancelWindow.ShowDialog();
            bool? userInput = yesCancelWindow.GetUserInput();
            // A null or false answer falls through and resumes polling, and only a true answer
            // closes the window with DialogResult true.
            if (userInput.HasValue)
            {
                userInput = yesCancelWindow.GetUserInput();
                if (userInput.GetValueOrDefault())
                {
                    DialogResult = true;
                    Close();
                    return;
                }
            }
            _startTimer.Start();
        }

        private async void OnStartTimerTick()
        {
            _startTimer.Stop();

            // Example: 0 becomes 1, 3 becomes 4, and 4 wraps to 1.
            counter = counter % 4 + 1;
            RevealProgressLabelIfItemExpired(Constants.SplashScreenProgressHiddenTimeInSeconds);
            // The check runs synchronously while the timer is stopped, and it restarts only after
            // an outcome is handled, so ticks never overlap.
            VersionCheckOutcome versionCheckOutcome = GetVersionCheckOutcome();
            switch (versionCheckOutcome)
            {
            case VersionCheckOutcome.Ok:
                Dispatcher.BeginInvoke((Action)HandleVersionOkMessage);
                break;

            case VersionCheckOutcome.VersionDisabled:
                Dispatcher.BeginInvoke((Action)HandleVersionDisabledMessage);
                break;

            // Error means a non-OK status: with settings already loaded polling just continues,
            // otherwise the wait text is shown before retrying.
            case VersionCheckOutcome.Error:
                if (_settingsManager.SettingsLoaded)
                {
                    StartTimer();
                }
                else
                {
                    Dispatcher.BeginInvoke((Action)HandleCouldNotContactServerMessage);
                    StartTimer();
                }
                break;

            // This branch catches Exception, which is logged by GetVersionCheckOutcome, and it
            // retries like an error.
            default:
                StartTimer();
                break;
            }
        }

        private void StartTimer()
        {
            _startTimer.Start();
        }

        /// <summary>
        /// Sends the SHA-256 of input together with the assembly version and maps the reply: a
        /// non-OK status gives Error, a thrown exception gives Exception, and otherwise the
        /// response body decides.
        /// </summary>
        private VersionCheckOutcome GetVersionCheckOutcome()
        {
            string version = GetType().Assembly.GetName().Version.ToString();
            string sha256Hash = GetStringSha256Hash(input);
            try
            {
                VersionCheckResponse response = ApplicationManager.Instance.VersionCheck2(sha256Hash, version);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return VersionCheckOutcome.Error;
                }
                return GetVersionFromGoodResponse(response);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return VersionCheckOutcome.Exception;
            }
        }

        /// <summary>
        /// A false CanUseApplication wins; otherwise the description is logged as a warning, with
        /// the link added after a blank line when it is present, and the outcome is Ok.
        /// </summary>
        private VersionCheckOutcome GetVersionFromGoodResponse(VersionCheckResponse response)
        {
            if (!response.CanUseApplication)
            {
                return VersionCheckOutcome.VersionDisabled;
            }
            string logMessage = response.Link == null
                ? response.OnlineDescription
                : string.Join("", response.OnlineDescription, Environment.NewLine, Environment.NewLine, "For more information, visit: ", response.Link);
            _logger.Warn(logMessage);
            return VersionCheckOutcome.Ok;
        }

        /// <summary>
        /// Nothing happens until the given seconds have passed since StartTime. For example, with 5
        /// seconds and a start at 10:00:00, a tick at 10:00:03 returns early and a tick at 10:00:06
        /// queues the welcome text.
        /// </summary>
        private void RevealProgressLabelIfItemExpired(double progressHiddenTimeInSeconds)
        {
            if (DateTime.Now < StartTime.AddSeconds(progressHiddenTimeInSeconds))
            {
                return;
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                lblWait.Text = "Welcome to GP Buddy";
                lblMessage.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Returns the digest as 64 uppercase hex digits, since BitConverter.ToString gives pairs
        /// like AB-CD and the dashes are removed. Null or empty text gives an empty string instead
        /// of a hash.
        /// </summary>
        private string GetStringSha256Hash(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            using (SHA256Managed sha256Managed = new SHA256Managed())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                return BitConverter.ToString(sha256Managed.ComputeHash(bytes)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// In the same tick this is queued after the reveal at the same priority, so it runs later
        /// and hides the message again.
        /// </summary>
        private void HandleCouldNotContactServerMessage()
        {
            lblWait.Text = "Please Wait";
            lblMessage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// False tells the caller of ShowDialog that this version may not be used.
        /// </summary>
        private void HandleVersionDisabledMessage()
        {
            DialogResult = false;
            Close();
        }

        private void HandleVersionOkMessage()
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Exception is 0, the enum's default value, and the tick switch handles it in its default
        /// branch.
        /// </summary>
        private enum VersionCheckOutcome
        {
            Exception = 0,
            Error = 1,
            Ok = 2,
            VersionDisabled = 3,
        }
    }
}
