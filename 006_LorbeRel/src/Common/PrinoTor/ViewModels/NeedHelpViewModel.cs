/*
 * View model for the help view. It exposes two commands that hand configured values to the Windows
 * shell. One opens a mailto link to the diagnostics help address, and the other opens the help
 * URL. Both commands can always execute. Any failure to start the process is logged rather than
 * thrown.
 */
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TordeNia.Widget.Common
{    
    public class NeedHelpViewModel : INeedHelpViewModel
    {
        private readonly IBuddyLogger _logger;
        private readonly ISettingsProvider _settingsProvider;

        public NeedHelpViewModel(IBuddyLoggerFactory buddyLoggerFactory, ISettingsProvider settingsProvider)
        {   
            // Log entries are attributed to NeedHelpView, the view type, and not to this view
            // model.
            _logger = buddyLoggerFactory.GetLoggerFor<NeedHelpView>();
            _settingsProvider = settingsProvider;
            LearnMoreHereCommand = new RelayCommand(ExecuteLearnMoreHere, CanExecuteLearnMoreHere);
            MailToCommand = new RelayCommand(ExecuteMailTo, CanExecuteMailTo);
        }

        
        public ICommand LearnMoreHereCommand { get; }
        public ICommand MailToCommand { get; }

        private void ExecuteMailTo(object obj)
        {
            try
            {
                var emailLogsInformation = $"mailto:{_settingsProvider.DiagnosticsScreenHelpEmailId}";
                ProcessStartInfo info = new ProcessStartInfo(emailLogsInformation);
                // Shell execution lets Windows resolve the mailto: scheme to the default mail
                // client instead of treating the string as an executable path.
                info.UseShellExecute = true;
                Process process = Process.Start(info);
            }
            catch (Exception ex) 
            { 
                _logger.Error(ex, nameof(NeedHelpView), nameof(ExecuteMailTo));
            }
        }

        private bool CanExecuteMailTo(object arg)
        {
            return true;
        }

        private void ExecuteLearnMoreHere(object obj)
        {
            try
            {
                // The URL opens in whatever handler the shell has registered for its scheme.
                ProcessStartInfo info = new ProcessStartInfo(_settingsProvider.BuddyHelpUrl);
                info.UseShellExecute = true;
                Process.Start(info);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(NeedHelpView), nameof(ExecuteLearnMoreHere));
            }
        }

        private bool CanExecuteLearnMoreHere(object arg)
        {
            return true;
        }
    }

}
