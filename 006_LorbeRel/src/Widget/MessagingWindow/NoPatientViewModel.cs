/*
 * Gives the no-patient view a help link from settings, a patient-refresh error flag read live from
 * IBuddyState, and a command that publishes ShowDiagnosticsEvent on the event aggregator. The
 * constructor subscribes to TriedPatientRefresh, so each refresh attempt raises a change for
 * HasPatientRefreshError. Dispose removes that handler, so the shared state no longer calls into
 * this view model once it is disposed.
 */
using System;
using System.Windows.Input;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Diagnostics;

namespace TordeNia.Widget.MessagingWindow
{
    public class NoPatientViewModel : ViewModelBase, INoPatientViewModel
    {
        #region private fields

        private readonly ISettingsProvider _settingsProvider;
        private readonly IBuddyState _buddyState;
        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region contructor
        public NoPatientViewModel(ISettingsProvider settingsProvider, IBuddyState buddyState, IEventAggregator eventAggregator)
        {
            _settingsProvider = settingsProvider;
            _buddyState = buddyState;
            _eventAggregator = eventAggregator;
            ShowDiagnosticsCommand = new RelayCommand(ExecuteShowDiagnostics);
            _buddyState.TriedPatientRefresh += BuddyState_TriedPatientRefresh;
        }

        #endregion

        #region public props

        /// <summary>
        /// The value is not stored here, and each read asks the state object. Only the
        /// TriedPatientRefresh handler below tells bindings to read it again.
        /// </summary>
        public bool HasPatientRefreshError => _buddyState.HasPatientRefreshError;
        public ICommand ShowDiagnosticsCommand { get; }
        public string HelpUrl => _settingsProvider.BuddyHelpUrl;
        #endregion

        #region public methods
        public void Dispose()
        {
            _buddyState.TriedPatientRefresh -= BuddyState_TriedPatientRefresh;
        }

        #endregion

        #region private methods

        private void ExecuteShowDiagnostics(object args)
        {
            // navigate to the diagnostics window
            this._eventAggregator.Publish(new ShowDiagnosticsEvent(this));
        }

        #endregion

        #region event handlers

        private void BuddyState_TriedPatientRefresh(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.HasPatientRefreshError));
        }

        #endregion
    }
}
