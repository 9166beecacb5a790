/*
 * Runs the widget's session loop: a splash-screen connection check, an account login (automatic or
 * through a login window), and then the Buddy window shown modally while a background worker runs.
 * ShowWidgetAsync is serialized by a one-slot semaphore. Both the Buddy logoff event and the login
 * window's Finished event call it again, so a new session starts after each one ends. Current-user
 * changes arrive through the event aggregator; they clear the old user's state and attach a newly
 * created target system.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Logon;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessageDialogs;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using SplashScreen = TordeNia.Widget.Logon.SplashScreen;

namespace TordeNia.Widget.Launcher;

public class WidgetManager : IWidgetManager
{
    private IUserAccountRepository _userAccountRepository;

    public WidgetManager(IBuddyLoggerFactory buddyLoggerFactory,
                IBuddyState buddyState,
                Func<AppBackgroundWorker> appBackgroundWorkerFactory,
                Func<Buddy> buddyFactory,
                Func<SplashScreen> splashScreenFactory,
                IUserAccountManager accountManager,
                Func<ILogInWindowViewModel> logInWindowViewModelFactory,
                IUserAccountRepository userAccountRepository,
                IEventAggregator eventAggregator)
    {
        _logger = buddyLoggerFactory.GetLoggerFor<WidgetManager>();
        _buddyState = buddyState;
        _appBackgroundWorkerFactory = appBackgroundWorkerFactory;
        _buddyFactory = buddyFactory;
        _splashScreenFactory = splashScreenFactory;
        _accountManager = accountManager;
        _logInWindowViewModelFactory = logInWindowViewModelFactory;
        _userAccountRepository = userAccountRepository;
        _eventAggregator = eventAggregator;
        // Up to five CurrentUserChangedAsync calls may hold this at once, so it limits those calls
        // rather than serializing them.
        _userSemaphore = new SemaphoreSlim(5, 5);
        // One slot, so a second ShowWidgetAsync waits until the running one returns, which for a
        // shown widget is after the Buddy dialog closes.
        _widgetSemaphore = new SemaphoreSlim(1, 1);
        _appManager = ApplicationManager.Instance;
        _eventAggregator.Subscribe<CurrentUserChangedEvent>(this,
            async args => { await CurrentUserChangedAsync(args); });
    }

    public bool IsWidgetVisible { get; private set; }

    public LogInMode AccountLogInMode { get; set; } 

    private readonly IBuddyLogger _logger;
    private readonly IBuddyState _buddyState;
    private readonly Func<AppBackgroundWorker> _appBackgroundWorkerFactory;
    private readonly Func<Buddy> _buddyFactory;
    private readonly Func<SplashScreen> _splashScreenFactory;
    private readonly IUserAccountManager _accountManager;
    private readonly ApplicationManager _appManager;
    private readonly Func<ILogInWindowViewModel> _logInWindowViewModelFactory;
    private readonly IEventAggregator _eventAggregator;
    private readonly SemaphoreSlim _userSemaphore;
    private readonly SemaphoreSlim _widgetSemaphore;
    private Buddy? _buddy;

    public async Task ResetWidgetPosition()
    {
        if (_buddy is not null)
        {
            // Example: with a work-area width of 1920 and a Buddy width of 300, Left is 1920 - 350
            // = 1570, leaving a 50-pixel gap at the right edge.
            _buddy.Left = SystemParameters.WorkArea.Width - (_buddy.Width + 50);
            _buddy.Top = 100;
        }
    }

    public async Task ShowWidgetAsync(bool postLogin)
    {
        await _widgetSemaphore.WaitAsync();

        try
        {
            _logger.Info("Showing Widget", "Widget");

            // Set before the connection check so the flag is already true during the splash
            // screen; every early return below sets it back to false.
            IsWidgetVisible = true;

            if (!CheckConnection())
            {
                IsWidgetVisible = false;

                return;
            }

            // The error dialog appears only when postLogin is true; otherwise a failed login falls
            // through to the CurrentUser check. A login window opened by LoginAsync will later
            // call ShowWidgetAsync, which waits on the semaphore until this call releases it.
            if (!await LoginAsync() && postLogin)
            {
                var prompt = "Unable to log into User account. Please login again. If the issue persists, please contact support";
                DialogHandler.DisplayErrorMessage("TordeNia Connection Error", prompt, string.Empty, "Close", "Error", Application.Current?.MainWindow);
                IsWidgetVisible = false;

                return;
            }

            if (_buddyState.CurrentUser is null)
            {
                IsWidgetVisible = false;
                return;
            }

            _buddy = _buddyFactory();
            // When the user logs off from Buddy, the handler calls ShowWidgetAsync again to start
            // a new session.
            _buddy.BuddyUserLogoff += OnBuddyUserLogoff;

            var backgroundWorker = _appBackgroundWorkerFactory();
            backgroundWorker.Start();
            _buddy.Visibility = Visibility.Visible;
            // ShowDialog blocks until Buddy closes, so the worker runs for exactly the lifetime of
            // the window and is stopped afterwards.
            _buddy.ShowDialog();

            _logger.Info("Initialisation Complete", "Widget");

            await backgroundWorker.StopAsync();

            IsWidgetVisible = false;
            _logger.Info("Widget Closed", "Widget");
        }
        finally
        {
            _widgetSemaphore.Release();
        }
    }


    private async Task<bool> LoginAsync()
    {
        bool roleAttached = false;

        var accounts = await _userAccountRepository.GetAccountsAsync();

        // If any stored accounts exist, the login window offers account picking; with none it asks
        // for a username and password.
        this.AccountLogInMode = accounts.Any() ? LogInMode.PickAccount : LogInMode.UsernameAndPassword;
        var account = accounts.FirstOrDefault(t => t.IsCurrent);

        // No account is marked current, so the login window is opened non-modally and false is
        // returned straight away.
        if (account is null)
        {
            this.ShowLoginView();
            return roleAttached;
        }

        roleAttached = await _accountManager.TryAutoLogInAsync(account);
        if (!roleAttached)
        {
            // After a failed automatic login, the user is switched to picking an account, even if
            // other accounts could be tried.
            this.AccountLogInMode = LogInMode.PickAccount;
            this.ShowLoginView();
        }

        return roleAttached;
    }


    private async void OnBuddyUserLogoff(object? sender, EventArgs e)
    {
        await ShowWidgetAsync(false);
    }

    private bool CheckConnection()
    {
        var alertDialog = _splashScreenFactory();
        alertDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // A null DialogResult, such as from a window closed without a result, counts as a failed
        // connection.
        if (alertDialog.ShowDialog() ?? false)
        {
            _logger.Info("Connected Successfully", "Connection");

            return true;
        }
        else
        {
            _logger.Error("Failed To Connect", "Connection");

            return false;
        }
        
    }

    private async Task CurrentUserChangedAsync(CurrentUserChangedEvent e)
    {
        await _userSemaphore.WaitAsync();

        try
        {
            // The old user's state is cleared before the new one is set up, so a switch between
            // two users runs both branches in that order.
            if (e.OldBuddyUser is not null)
            {
                DisposeUserResources();
            }

            if (e.NewBuddyUser is not null)
            {
                InitializeUserResources();
            }
        }
        finally
        {
            _userSemaphore.Release();
        }
    }

    private void DisposeUserResources()
    {
        _buddyState.ClearCurrentPatient();
        _buddyState.Dispose();
    }

    private void InitializeUserResources()
    {
        // If the response reports failure, it is only logged, and execution still continues to
        // SetClinicalSystem.
        var response = _appManager.CreateTargetSystem();

        if (!response.Success)
        {
            _logger.Error($"{response.Description}.{Environment.NewLine}Please check event log.", "TargetSystem");

        }

        _buddyState.SetClinicalSystem(response.TargetSystem!);
    }

    private void ShowLoginView()
    {
        TitleWindow window = null;
        var loginView = new LogInWindowView();
        var viewModel = _logInWindowViewModelFactory();
        viewModel.LoginMode = this.AccountLogInMode;
        loginView.SetViewModel(viewModel);

        // The current Buddy window, if there is one, is hidden so only the login window is
        // visible.
        _buddy?.Hide();
        window = new TitleWindow(loginView);
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;


        // This local function captures window and is attached to Finished. When login finishes, it
        // closes the window and restarts the flow with postLogin false.
        async void OnWindowClose(object? s, EventArgs args)
        {
            window.Close();
            await ShowWidgetAsync(false);
        }

        viewModel.SetWindow(window);
        viewModel.Finished += OnWindowClose;

        // Show is non-modal and returns at once, which is why LoginAsync returns false while the
        // login window is still open.
        window.Show();
    }
}
