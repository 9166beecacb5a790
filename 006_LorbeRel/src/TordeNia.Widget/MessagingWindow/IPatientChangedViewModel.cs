/*
 * Contract for a notifying view model that presents two patient updates, the buddy patient and the
 * clinical-system patient, and raises events to continue or to switch patient.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Patient;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IPatientChangedViewModel : IViewModel,INotifyPropertyChanged
    {
        PatientUpdate BuddyPatient { get; set; }
        PatientUpdate ClinicalSystemPatient { get; set; }

        event EventHandler ContinueRequested;
        event EventHandler SwitchPatientRequested;
    }
}
