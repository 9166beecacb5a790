/*
 * Backs a general settings screen: four toggles mirror flags held by the settings manager, and the
 * current user's name and OdsCode come from the buddy state. Each toggle setter updates its field
 * through SetProperty and then writes the value through to the settings manager, so the screen and
 * the stored settings change together. The constructor starts PopulateCurrentSettings on a
 * separate task, so values arrive after construction, and loading them also goes through the
 * write-through setters. Three commands open the profile URL, the help URL and a mailto link
 * through Process.Start.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Maintenance
{
    public class GeneralSettingsViewModel : ViewModelBase, IGeneralSettingsViewModel
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IBuddyLogger _logger;
        private readonly IBuddyState _buddyState;

        private bool _isShowBuddyToolbarWithWindows;
        private bool _isShowBuddyToolbarWithClinicalSystem;
        private bool _isAutoShowToolbarEnabled;
        private bool _isDesktopNotificationEnabled;

        private string _userName;
        private string _odsCode;

        public GeneralSettingsViewModel(ISettingsManager settingsManager, IBuddyLoggerFactory buddyLoggerFactory, IBuddyState buddyState, IAboutViewModel aboutViewModel)
        {
            // The logger is obtained for the GeneralSettingsView type, not for this view model.
            _logger = buddyLoggerFactory.GetLoggerFor<GeneralSettingsView>();
            _settingsManager = settingsManager;
            _buddyState = buddyState;
            AboutViewModel = aboutViewModel;
            // Not awaited, so the properties may still hold their defaults (false and null) when
            // the view first binds, and any exception from the load is not observed here.
            Task.Factory.StartNew(PopulateCurrentSettings);
            ManageAccountCommand = new CommandHandler(ExecuteManageAccount, () => true);
            LearnMoreHereCommand = new RelayCommand(ExecuteLearnMoreHere, CanExecuteLearnMoreHere);
            MailToCommand = new RelayCommand(ExecuteMailTo, CanExecuteMailTo);
        }

        public bool IsShowBuddyToolbarWithWindows
        {
            get => _isShowBuddyToolbarWithWindows;
            set
            {
                SetProperty(ref _isShowBuddyToolbarWithWindows, value);
                // Also writes the complement into the clinical-system flag, so the two start
                // options stay exclusive in the settings manager.
                SetStartBuddyWithWindows(value);
            }
        }

        public bool IsShowBuddyToolbarWithClinicalSystem
        {
            get => _isShowBuddyToolbarWithClinicalSystem;
            set
            {
                SetProperty(ref _isShowBuddyToolbarWithClinicalSystem, value);
                SetStartBuddyWithClinicalSystem(value);
            }
        }

        public bool IsAutoShowToolbarEnabled
        {
            get => _isAutoShowToolbarEnabled;
            set
            {
                SetProperty(ref _isAutoShowToolbarEnabled, value);
                _settingsManager.IsAutoShowBuddyToolbarEnabled = value;
            }
        }

        public bool IsDesktopNotificationEnabled
        {
            get => _isDesktopNotificationEnabled;
            set
            {
                SetProperty(ref _isDesktopNotificationEnabled, value);
                _settingsManager.IsDesktopNotificationEnabled = value;
            }
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string OdsCode
        {
            get => _odsCode;
            set => SetProperty(ref _odsCode, value);
        }

        public IAboutViewModel AboutViewModel { get; }
        
        public ICommand ManageAccountCommand { get; }
        public ICommand LearnMoreHereCommand { get; }
        public ICommand MailToCommand { get; }

        public void PopulateCurrentSettings()
        {
            IsShowBuddyToolbarWithWindows = _settingsManager.IsShowToolbarWithBuddyStartEnabled;
            IsShowBuddyToolbarWithClinicalSystem = _settingsManager.IsShowBuddyToolbarWithClinicalSystemEnabled;
            IsAutoShowToolbarEnabled = _settingsManager.IsAutoShowBuddyToolbarEnabled;
            IsDesktopNotificationEnabled = _settingsManager.IsDesktopNotificationEnabled;
            UserName = _buddyState.CurrentUser.FullName;
            OdsCode = _buddyState.CurrentUser.OdsCode;
        }

        /// <summary>
        /// For example, true stores true for start-with-Windows and false for
        /// start-with-clinical-system.
        /// </summary>
        private void SetStartBuddyWithWindows(bool value)
        {
            _settingsManager.IsShowToolbarWithBuddyStartEnabled = value;
            _settingsManager.IsShowBuddyToolbarWithClinicalSystemEnabled = !value;
        }

        /// <summary>
        /// This mirrors SetStartBuddyWithWindows, so whichever setter ran last decides both stored
        /// flags.
        /// </summary>
        private void SetStartBuddyWithClinicalSystem(bool value)
        {
            _settingsManager.IsShowBuddyToolbarWithClinicalSystemEnabled = value;
            _settingsManager.IsShowToolbarWithBuddyStartEnabled = !value;
        }

        private void ExecuteManageAccount()
        {
            // The configured URL is passed straight to Process.Start, and the returned process is
            // not used.
            var proc = Process.Start(_settingsManager.UserProfileUrl);
        }

        private void ExecuteMailTo(object obj)
        {
            try
            {
                // UseShellExecute hands the mailto URI to the shell's registered mail handler
                // instead of starting it as an executable.
                var sInfo = new ProcessStartInfo($"mailto:{_settingsManager.DiagnosticsScreenHelpEmailId}")
                {
                    UseShellExecute = true
                };
                var proc = Process.Start(sInfo);
            }
            catch (Exception ex)
            {
                // A failure, for example when no mail handler is registered, is logged rather than
                // rethrown.
                _logger.Error(ex, "Could not send email", "Contact GP Buddy support by creating a new email to:"); 
            }
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecuteMailTo(object arg)
        {
            return true;
        }

        private void ExecuteLearnMoreHere(object obj)
        {
            var proc = Process.Start(_settingsManager.BuddyHelpUrl);
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecuteLearnMoreHere(object arg)
        {
            return true;
        }
    }
}
