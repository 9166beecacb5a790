using TordeNia.Common;
using TordeNia.Widget.ApplicationUpdates;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.Launcher;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Unity;
using CefSharp;
using CefSharp.Wpf;


namespace TordeNia.Widget
{
    public class App : Application
    {
        const string ExeLocalPath = @"talnoVik\lorbeRel\Bin\lorbeRel.exe";
        const string ShowToolbarArgument = "show";
        IBuddyLogger _logger;
        IUnityContainer _unityContainer;
        ISystemTrayManager _systemTrayManager;

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Don't close application when the last window closes
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            SetupUiCulture();

            _unityContainer = new UnityContainer();
            DependencyHelper.ConfigureContainer(_unityContainer);
            _logger = _unityContainer.Resolve<IBuddyLoggerFactory>().GetLoggerFor<App>();

            SetupNetworkSecurity();
            SetupExceptionHandling();
            if (!EnsureIsSingletonProcess())
                return;

            CheckDuplicateInstallation();
            InitialiseCef();
            InitializeStatics();
            LogVersion();

            _unityContainer.Resolve<IDispatchProvider>().SetDispatcher(Dispatcher);

            _unityContainer.Resolve<IApplicationUpdater>().UpdateStarting += App_UpdateStarting;
            _unityContainer.Resolve<IApplicationUpdater>().UpdateStarted += App_UpdateStarted;

            _systemTrayManager = _unityContainer.Resolve<ISystemTrayManager>();

            _systemTrayManager.QuitRequest += SystemTrayManager_QuitRequest;

            var showToolbar = e.Args.Contains(ShowToolbarArgument);

            _logger.Info("Application Is Launching");
            await _systemTrayManager.StartAsync(showToolbar);
        }

        private void InitialiseCef()
        {
            try
            {
                var cefSetting = new CefSettings() { SchemeHandlerFactories = { new Manager.myGPSchemeHandlerFactory() } };
                cefSetting.RegisterScheme(new CefCustomScheme
                {
                    SchemeName = "https",
                    IsSecure = true,
                    SchemeHandlerFactory = new Manager.myGPSchemeHandlerFactory()
                });
                if (CefSharp.Cef.Initialize(cefSetting, performDependencyCheck: true, browserProcessHandler: null) == false)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    else
                        MessageBox.Show($"Failed to initialise Cef Subsystem.");
                }
                else
                {
                    CefSharp.Cef.GetGlobalCookieManager()?.DeleteCookies();
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, ex.Message);
                MessageBox.Show($"Failed to initialise Cef Subsystem. {ex.Message} {ex.StackTrace}");
            }
        }

        private void SetupNetworkSecurity()
        {
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 |
                SecurityProtocolType.Tls12;
        }

        private static void SetupUiCulture()
        {
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                       new FrameworkPropertyMetadata(
                          XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private void SetupExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            TaskScheduler.UnobservedTaskException +=
                (s, e) =>
                {
                    _logger.Error(e.Exception.Flatten(), e.Exception.Message, nameof(UnhandledExceptionEventArgs));
                    e.SetObserved();
                };
        }

        void InitializeStatics()
        {
            Manager.ApplicationManager.Initialize(
                             _unityContainer.Resolve<IBuddyLoggerFactory>(),
                             _unityContainer.Resolve<IEndPoints>(),
                             _unityContainer.Resolve<BuddyCommon.IBuddyState>(),
                             _unityContainer.Resolve<MyGPService.Repository.ITordeNiaConnectRepository>(),
                             _unityContainer.Resolve<TordeNia.DataAccess.MessageTemplates.ITemplateRepository>(),
                             _unityContainer.Resolve<Common.ITimeProvider>(),
                             _unityContainer.Resolve<ISettingsProvider>(),
                             _unityContainer.Resolve<Manager.ITokenManager>(),
                             _unityContainer.Resolve<Func<TargetSystems.SystmOne.Session.ISystmOneAttendant>>(),
                             _unityContainer.Resolve<Func<BuddyCommon.IImportantTaskRegistry>>(),
                             _unityContainer.Resolve<Func<TargetSystems.Emis.EmisWeb>>(),
                             _unityContainer.Resolve<Func<TargetSystems.SystmOne.SystmOne>>(),
                             _unityContainer.Resolve<TordeNia.DataAccess.Authentication.IAuthenticationService>(),
                             _unityContainer.Resolve<Func<TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem>>());

            PageBase.InitialiseStatics(
                _unityContainer.Resolve<Common.Logging.IBuddyLoggerFactory>(),
                _unityContainer.Resolve<IReportingService>(),
                _unityContainer.Resolve<IDispatchProvider>());
        }

        private void SystemTrayManager_QuitRequest(object sender, EventArgs e)
        {
            Shutdown();
        }

        private void App_UpdateStarting(object sender, EventArgs e)
        {
            _unityContainer.Resolve<IBuddyLoggerFactory>().ShutdownAllLogging();
        }

        private void App_UpdateStarted(object sender, EventArgs e)
        {
            base.Shutdown();
        }

        private void Shutdown()
        {
            _unityContainer.Resolve<IBuddyLoggerFactory>().ShutdownAllLogging();
            base.Shutdown();
        }

        private void CheckDuplicateInstallation()
        {
            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ExeLocalPath);
            string programFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ExeLocalPath);

            //been copied to both locations?
            if (File.Exists(localPath) && File.Exists(programFiles))
            {
                MessageBox.Show(
                    $@"{@"Your computer has two "}{AppConstants.ApplicationName}{@" installs which is not supported - Please determine which of the two installs you wish to keep and then make sure the other install is removed, then try again."}",
                    "Multiple installations",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private bool EnsureIsSingletonProcess()
        {
            if (AppInstanceChecker.CheckForClash(isForMiniApp: true))
                return true;

            _logger.Warn("Initiating exit as another instance of app is running...");
            MessageBox.Show(
                $@"{@"It would appear that another instance of "}{AppConstants.ApplicationName}{@" is already running - this instance will now shut down after clicking OK"}",
                "Another instance is active",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            Shutdown();
            return false;
        }

        private void LogVersion()
        {
            var appVersionProvider = _unityContainer.Resolve<IApplicationVersionProvider>();
            _logger.Info($"Launching - AppVersion: {appVersionProvider.InstalledVersionNumber}, FileVersion: {FileVersionInfo.GetVersionInfo(GetType().Assembly.Location).FileVersion}.");
        }

        void Application_Exit(object sender, ExitEventArgs e)
        {
            _unityContainer.Resolve<IBuddyLoggerFactory>().ShutdownAllLogging();
        }


        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {

            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.Exit += new System.Windows.ExitEventHandler(this.Application_Exit);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        void CurrentDomain_UnhandledException(object s, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                _logger.Error(ex, ex.Message, nameof(UnhandledExceptionEventArgs));
            }
            else
            {
                _logger.Error(e.ToString(), nameof(UnhandledExceptionEventArgs));
            }
        }
    }
}
