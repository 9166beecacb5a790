/*
 * Presents two PatientUpdate records side by side, one in BuddyPatient and one in
 * ClinicalSystemPatient, and exposes each one's full name as a bindable string. It also turns two
 * commands into plain events, so whoever shows this view model decides what Continue and Switch
 * Patient actually do.
 */
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Patient;
using System;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    public class PatientChangedViewModel : ViewModelBase, IPatientChangedViewModel
    {
        private PatientUpdate _buddyPatient;
        private PatientUpdate _clinicalSystemPatient;

        public PatientChangedViewModel()
        {
            ContinueCommand = new RelayCommand(ExecuteContinue);
            SwitchPatientCommand = new RelayCommand(ExecuteSwitchPatient);
        }

        public PatientUpdate BuddyPatient
        {
            get => _buddyPatient;
            set
            {
                // The name property is computed and has no backing field, so its change is
                // announced here. Without this, bindings to BuddyPatientName keep the old text. It
                // is announced even when SetProperty saw no change.
                SetProperty(ref _buddyPatient, value);
                OnPropertyChanged(nameof(BuddyPatientName));
            }
        }

        /// <summary>
        /// A null patient yields an empty string rather than null, so the bound text is blank.
        /// </summary>
        public string BuddyPatientName => BuddyPatient?.FullName ?? string.Empty;

        public PatientUpdate ClinicalSystemPatient
        {
            get => _clinicalSystemPatient;
            set
            {
                // Same reason as for BuddyPatient: ClinicalSystemPatientName is derived and must
                // be announced by hand.
                SetProperty(ref _clinicalSystemPatient, value);
                OnPropertyChanged(nameof(ClinicalSystemPatientName));
            }
        }
        public string ClinicalSystemPatientName => ClinicalSystemPatient?.FullName ?? string.Empty;
        public ICommand ContinueCommand { get; }
        public ICommand SwitchPatientCommand { get; }

        public event EventHandler ContinueRequested;
        public event EventHandler SwitchPatientRequested;

        /// <summary>
        /// The command parameter is ignored. With no subscriber the command does nothing.
        /// </summary>
        private void ExecuteContinue(object obj)
        {
            if (ContinueRequested == null)
            {
                return;
            }

            ContinueRequested(this, EventArgs.Empty);
        }

        private void ExecuteSwitchPatient(object obj)
        {
            if(SwitchPatientRequested == null)
            {
                return;
            }

            SwitchPatientRequested(this, EventArgs.Empty);
        }
    }
}
