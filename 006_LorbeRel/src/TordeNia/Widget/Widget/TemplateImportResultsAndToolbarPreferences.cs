/*
 * View-model types for template import results and toolbar preferences. ImportedTemplate turns its
 * two flags, Individual and Batch, into one TemplateTypeEnum value and back.
 * TemplateImportResultGroup holds a list of results whose visibility is copied from the group's
 * IsExpanded when ShowHideTemplate is called. ToolbarPreferencesViewModel loads four
 * toolbar-button flags from ISettingsManager. Every later assignment to one of those flags writes
 * it back to the settings manager and publishes a SettingsChangedEvent. Two commands open a help
 * URL and a mail client, using values from the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Maintenance.Events;

namespace TordeNia.Widget.Maintenance
{
    public class ImportedTemplate : INotifyPropertyChanged
    {
        private bool _import;

        public ImportedTemplate() { }

        public bool Import
        {
            get
            {
                return _import;
            }
            set
            {
                _import = value;
                // Raises PropertyChanged on every assignment, even when the new value equals the
                // old one.
                NotifyPropertyChanged(nameof(Import));
            }
        }

        public string Title { get; set; }

        public string Body { get; set; }

        public string Snomed { get; set; }

        public string SnomedCode { get; set; }

        public string SnomedTerm { get; set; }

        public string Group { get; set; }

        public bool Individual { get; set; }

        public bool Batch { get; set; }

        public bool HasDuplicate { get; set; }

        public TemplateTypeEnum Type
        {
            // Individual with Batch gives Both, and Individual alone gives Individual. Every other
            // combination gives Batch, including both flags false, so a template with neither flag
            // set reads back as Batch.
            get
            {
                if (Individual)
                {
                    if (Batch)
                    {
                        return TemplateTypeEnum.Both;
                    }
                }

                if (Individual)
                {
                    return TemplateTypeEnum.Individual;
                }

                return TemplateTypeEnum.Batch;
            }
            // Sets both flags together, so reading Type back returns the value just set. A value
            // outside the three cases leaves the flags unchanged. Neither the flags nor Type raise
            // change notifications.
            set
            {
                switch (value)
                {
                    case TemplateTypeEnum.Individual:
                        Individual = true;
                        Batch = false;
                        break;
                    case TemplateTypeEnum.Batch:
                        Individual = false;
                        Batch = true;
                        break;
                    case TemplateTypeEnum.Both:
                        Individual = true;
                        Batch = true;
                        break;
                }
            }
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        
    }

    public class TemplateImportResultGroup: ViewModelBase, IResultItem
    {
        private bool _isExpanded;

        public TemplateImportResultGroup() { }

        public bool IsEnabled { get; set; } = true;

        public string ResultTitle { get; set; }

        public bool Succeeded { get; set; }

        /// <summary>
        /// Setting this only raises a notification; it does not change item visibility until
        /// ShowHideTemplate is called.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value; 
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public List<TemplateImportResult> TemplateImportResults { get; set; } = new List<TemplateImportResult>();

        public void ShowHideTemplate()
        {
            // Sets each item's IsVisible to the current IsExpanded value, so an expanded group
            // shows all its results and a collapsed group hides them. The ToList copy means the
            // loop runs over a snapshot of the list.
            TemplateImportResults.ToList().ForEach(item => item.IsVisible = IsExpanded == true);
        }
    }

    public class TemplateImportResult : ViewModelBase, IResultItem
    {
        private bool _isVisible;

        public TemplateImportResult () { }
        public bool IsBatch { get; set; }

        public bool IsEnabled { get; set; }

        public bool HasImportedCompletedSuccesfully { get; set; }

        public string TemplateName { get; set; }

        public string FailureReason { get; set; }

        /// <summary>
        /// Depends only on IsBatch, giving "Batch" or "Individual", with no combined value. It
        /// raises no notification when IsBatch changes.
        /// </summary>
        public string TemplateType
        {
            get
            {
                if (IsBatch)
                {
                    return "Batch";
                }

                return "Individual";
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }

    public class ToolbarPreferencesViewModel : ViewModelBase, IToolbarPreferencesViewModel
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBuddyLogger _logger;
        private bool _isVideoConsultationButtonShown;
        private bool _isNewMessagingButtonShown;
        private bool _isInboxButtonShown;
        private bool _isEmailButtonShown;

        public ToolbarPreferencesViewModel(
            ISettingsManager settingsManager,
            IEventAggregator eventAggregator,
            IBuddyLoggerFactory buddyLoggerFactory)
        {
            _logger = buddyLoggerFactory.GetLoggerFor<ToolbarPreferencesViewModel>();
            _settingsManager = settingsManager;
            _eventAggregator = eventAggregator;
            // Both commands use a CanExecute that returns true, so they are always enabled.
            LearnMoreHereCommand = new RelayCommand(ExecuteLearnMoreHere, CanExecuteLearnMoreHere);
            MailToCommand = new RelayCommand(ExecuteMailTo, CanExecuteMailTo);
        }

        /// <summary>
        /// Each assignment goes through the matching setter. Loading therefore also writes each
        /// value back to the settings manager and publishes four SettingsChangedEvents, one per
        /// flag.
        /// </summary>
        public void PopulateCurrentSettings()
        {
            IsInboxButtonShown = _settingsManager.IsInboxButtonShown;
            IsVideoConsultationButtonShown = _settingsManager.IsVideoConsultationButtonShown;
            IsNewMessagingButtonShown = _settingsManager.IsNewMessagingButtonShown;
            IsEmailButtonShown = _settingsManager.IsEmailButtonShown;
        }

        public bool IsNewMessagingButtonShown
        {
            get => _isNewMessagingButtonShown;
            set
            {
                // The result of SetProperty is ignored. The settings write and the event are
                // therefore done on every assignment, even when the value is unchanged. The same
                // pattern is used by all four flag setters.
                SetProperty(ref _isNewMessagingButtonShown, value);
                _settingsManager.IsNewMessagingButtonShown = value;
                _eventAggregator.Publish(new SettingsChangedEvent(this));
            }
        }

        public bool IsVideoConsultationButtonShown
        {
            get => _isVideoConsultationButtonShown;
            set
            {
                SetProperty(ref _isVideoConsultationButtonShown, value);
                _settingsManager.IsVideoConsultationButtonShown = value;
                _eventAggregator.Publish(new SettingsChangedEvent(this));
            }
        }

        public bool IsInboxButtonShown
        {
            get => _isInboxButtonShown;
            set
            {
                SetProperty(ref _isInboxButtonShown, value);
                _settingsManager.IsInboxButtonShown = value;
                _eventAggregator.Publish(new SettingsChangedEvent(this));
            }
        }

        public bool IsEmailButtonShown
        {
            get => _isEmailButtonShown;
            set
            {
                SetProperty(ref _isEmailButtonShown, value);
                _settingsManager.IsEmailButtonShown = value;
                _eventAggregator.Publish(new SettingsChangedEvent(this));
            }
        }
        
        public System.Windows.Input.ICommand LearnMoreHereCommand{ get; }

        public System.Windows.Input.ICommand MailToCommand { get; }

        private void ExecuteMailTo(object obj)
        {
            try
            {
                // Prefixing the configured address with "mailto:" and setting UseShellExecute
                // hands the URI to the system's default mail handler. If the email id is empty,
                // only "mailto:" is launched.
                var psi = new System.Diagnostics.ProcessStartInfo("mailto:" + _settingsManager.DiagnosticsScreenHelpEmailId) {UseShellExecute= true,};
                var x = System.Diagnostics.Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Failures to launch are logged and swallowed, so the command never throws to the
                // view.
                _logger.Error(ex, "ToolbarPreferencesViewModel.ButtonHelp", "ExecuteMailTo()");
            }
        }

        private bool CanExecuteMailTo(object arg)
        {
            return true;
        }

        private void ExecuteLearnMoreHere(object obj)
        {
            // The configured URL is passed straight to Process.Start. Exceptions are not caught
            // here, so they reach whatever executes the command.
            var x = System.Diagnostics.Process.Start(_settingsManager.BuddyHelpUrl);
        }

        private bool CanExecuteLearnMoreHere(object arg)
        {
            return true;
        }

    }
}
