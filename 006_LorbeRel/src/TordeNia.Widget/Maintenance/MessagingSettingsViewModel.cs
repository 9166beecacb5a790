/*
 * A settings view model loads greeting and signature texts and two on/off flags, then writes each
 * later edit straight back. The constructor starts an async load that reads the repository. For
 * each text it uses the repository item when exactly one item of that type exists, and otherwise
 * the settings manager value. It fills the backing fields and raises change notifications. The
 * four text setters send update requests to the repository, the two flag setters write to the
 * settings manager, and CoerceChanges turns a flag off when its text is blank.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.DataAccess.GreetingsAndSignatures;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Maintenance
{
    public class MessagingSettingsViewModel : ViewModelBase, IMessagingSettingsViewModel
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IBuddyLogger _logger;
        private readonly IGreetingsAndSignaturesRepository _greetingsAndSignaturesRepository;

        private bool _isUserSignatureEnabled;

        private string _userSignatureText;

        private bool _isMessageGreetingsEnabled;

        private string _messageGreetingsText;

        private string _messageGreetingsTextForMinor;

        private string _messageGreetingsTextWithoutTitle;

        /// <summary>
        /// Holds the result of the latest repository read; only PopulateCurrentSettings reads or
        /// writes it.
        /// </summary>
        private GetGreetingsAndSignaturesResult _greetingsAndSignatures;

        public MessagingSettingsViewModel(
            ISettingsManager settingsManager,
            IGreetingsAndSignaturesRepository greetingsAndSignaturesRepository,
            IBuddyLoggerFactory buddyLoggerFactory)
        {
            // Log entries from this class are tagged with the view type, not with the view model
            // type.
            _logger = buddyLoggerFactory.GetLoggerFor<MessageSettingsView>();
            _settingsManager = settingsManager;
            _greetingsAndSignaturesRepository = greetingsAndSignaturesRepository;
            // The method is async void, so the constructor continues once the first await yields.
            // Until the load finishes, the texts stay null and the flags stay false. The commands
            // below are still assigned during construction.
            PopulateCurrentSettings();
            LearnMoreHereCommand = new RelayCommand(ExecuteLearnMoreHere, CanExecuteLearnMoreHere);
            MailToCommand = new RelayCommand(ExecuteMailTo, CanExecuteMailTo);
        }

        public bool IsUserSignatureEnabled
        {
            get { return _isUserSignatureEnabled; }
            set
            {
                // The result of SetProperty is ignored, so the settings manager is written on
                // every assignment, even when the value is unchanged.
                SetProperty(ref _isUserSignatureEnabled, value);
                _settingsManager.IsUserSignatureEnabled = value;
            }
        }

        public string UserSignatureText
        {
            get { return _userSignatureText; }
            set
            {
                // The field keeps the new value even if the update throws, because the catch only
                // logs the exception. Null and blank text are sent to the repository as they are.
                SetProperty(ref _userSignatureText, value);
                try
                {
                    var t = _greetingsAndSignaturesRepository.UpdateSignatureByType(new UpdateSignatureOrGreetingRequest {
                        ItemType = GreetingAndSignaturesEnums.UserSignature, 
                        ItemContent = value,
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "MessagingSettingsViewModel");
                }
            }
        }

        public bool IsMessageGreetingsEnabled
        {
            get { return _isMessageGreetingsEnabled; }
            set
            {
                SetProperty(ref _isMessageGreetingsEnabled, value);
                _settingsManager.IsMessageGreetingsEnabled = value;
            }
        }

        public string MessageGreetingsText
        {
            get { return _messageGreetingsText; }
            set
            {
                // This text is stored as the standard greeting through UpdateGreetingByType.
                SetProperty(ref _messageGreetingsText, value);

                try
                {
                    var t = _greetingsAndSignaturesRepository.UpdateGreetingByType(new UpdateSignatureOrGreetingRequest
                    {
                        ItemType = GreetingAndSignaturesEnums.StandardGreeting,
                        ItemContent = value,
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "MessagingSettingsViewModel");
                }
            }
        }

        public string MessageGreetingsTextForMinor
        {
            get { return _messageGreetingsTextForMinor; }
            set
            {
                // This text uses the same update path as the standard greeting, with the minor
                // greeting type.
                SetProperty(ref _messageGreetingsTextForMinor, value);
                try
                {
                    var t = _greetingsAndSignaturesRepository.UpdateGreetingByType(new UpdateSignatureOrGreetingRequest
                    {
                        ItemType = GreetingAndSignaturesEnums.GreetingForMinor,
                        ItemContent = value,
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "MessagingSettingsViewModel");
                }
            }
        }

        public string MessageGreetingsTextWithoutTitle
        {
            get { return _messageGreetingsTextWithoutTitle; }
            set
            {
                // This text uses the same update path, with the greeting-without-title type.
                SetProperty(ref _messageGreetingsTextWithoutTitle, value);
                try
                {
                    var t = _greetingsAndSignaturesRepository.UpdateGreetingByType(new UpdateSignatureOrGreetingRequest
                    {
                        ItemType = GreetingAndSignaturesEnums.GreetingWithoutTitle,
                        ItemContent = value,
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "MessagingSettingsViewModel");
                }
            }
        }

        /// <summary>
        /// Only the user signature and the standard greeting are checked; the minor and
        /// without-title texts have no flag here. For example, a signature of "   " with its flag
        /// on sets the flag to false, and the setter then writes false to the settings manager.
        /// </summary>
        public void CoerceChanges()
        {
            if (String.IsNullOrWhiteSpace(UserSignatureText))
            {
                if (IsUserSignatureEnabled)
                {
                    IsUserSignatureEnabled = false;
                }
            }
            if (String.IsNullOrWhiteSpace(MessageGreetingsText))
            {
                if (IsMessageGreetingsEnabled)
                {
                    IsMessageGreetingsEnabled = false;
                }
            }
        }

        public async void PopulateCurrentSettings()
        {
            try
            {
                // If this read throws, or if Greetings or Signatures is null so that Count throws,
                // control jumps to the catch. The texts then stay null and no text notifications
                // are raised.
                _greetingsAndSignatures
                    = await _greetingsAndSignaturesRepository.GetGreetingsAndSignatures();


                // The flags go through their public setters, which raise notifications and write
                // the same values back to the settings manager.
                IsUserSignatureEnabled = _settingsManager.IsUserSignatureEnabled;
                IsMessageGreetingsEnabled = _settingsManager.IsMessageGreetingsEnabled;

                // Exactly one item is required. With zero items, or with two standard greetings (a
                // count of 2), the settings manager text is used instead.
                if (_greetingsAndSignatures.Greetings.Count(g =>
                    g.ItemType == GreetingAndSignaturesEnums.StandardGreeting) == 1)
                {
                    // The backing field is assigned directly, so loading does not trigger the
                    // setter's repository update.
                    _messageGreetingsText = _greetingsAndSignatures.Greetings.First(g =>
                        g.ItemType == GreetingAndSignaturesEnums.StandardGreeting).ItemContent;
                }
                else
                    _messageGreetingsText = _settingsManager.MessageGreetingsText;
             
                // The same one-item rule decides between the repository and the settings manager
                // for the greeting without a title.
                if (_greetingsAndSignatures.Greetings.Count(g =>
                    g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle) == 1)
                {
                    _messageGreetingsTextWithoutTitle = _greetingsAndSignatures.Greetings.First(g =>
                        g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle).ItemContent;
                }
                else
                    _messageGreetingsTextWithoutTitle = _settingsManager.MessageGreetingsTextWithoutTitle;

                // The same rule applies to the greeting for minors.
                if (_greetingsAndSignatures.Greetings.Count(g =>
                        g.ItemType == GreetingAndSignaturesEnums.GreetingForMinor) == 1)
                {
                    _messageGreetingsTextForMinor = _greetingsAndSignatures.Greetings.First(g =>
                        g.ItemType == GreetingAndSignaturesEnums.GreetingForMinor).ItemContent;
                }
                else
                    _messageGreetingsTextForMinor = _settingsManager.MessageGreetingsTextForMinor;

                // Signatures are read from the Signatures list, not Greetings, with the same
                // one-item rule.
                if (_greetingsAndSignatures.Signatures.Count(s =>
                    s.ItemType == GreetingAndSignaturesEnums.UserSignature) == 1)
                {
                    _userSignatureText = _greetingsAndSignatures.Signatures.First(s =>
                        s.ItemType == GreetingAndSignaturesEnums.UserSignature).ItemContent;
                }
                else
                    _userSignatureText = _settingsManager.UserSignatureText;

                // These notifications are needed because the backing fields were set without the
                // setters. Without them, bound views would keep showing empty text.
                OnPropertyChanged(nameof(MessageGreetingsText));
                OnPropertyChanged(nameof(MessageGreetingsTextForMinor));
                OnPropertyChanged(nameof(MessageGreetingsTextWithoutTitle));
                OnPropertyChanged(nameof(UserSignatureText));
            }
            catch (Exception e)
            {
                _logger.Error(e, "MessagingSettingsViewModel");
            }
        }

        public ICommand LearnMoreHereCommand { get; }
        public ICommand MailToCommand { get; }

        private void ExecuteMailTo(object obj)
        {
            try
            {
                // The configured address becomes a mailto URI. Shell execution hands it to
                // whatever the operating system has registered for that scheme.
                var psi = new ProcessStartInfo(string.Format("mailto:{0}", _settingsManager.DiagnosticsScreenHelpEmailId));
                psi.UseShellExecute = true;
                // Failures to start the handler are caught below and only logged, so the command
                // does nothing visible on error.
                var t = Process.Start(psi);
            }
            catch (Exception e)
            {
                _logger.Error(e, nameof(LearnMoreHereCommand),
                    nameof(Process));
            }
        }

        /// <summary>
        /// The command is always enabled, so it never needs to re-query its state.
        /// </summary>
        private bool CanExecuteMailTo(object arg) => true;

        private void ExecuteLearnMoreHere(object obj)
        {
            try
            {
                // The configured URL is opened through the shell, which for a web address usually
                // means the default browser.
                var psi = new ProcessStartInfo(_settingsManager.VariableFieldsHelpUrl);
                psi.UseShellExecute = true;
                var p = Process.Start(psi);
            }
            catch (Exception e)
            {
                _logger.Error(e, nameof(LearnMoreHereCommand),
                    nameof(Process));
            }
        }

        /// <summary>
        /// Like the mail command, this command is always enabled.
        /// </summary>
        private bool CanExecuteLearnMoreHere(object arg) => true;
    }
}
