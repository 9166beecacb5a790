/*
 * Contract for a notifying view model that raises PatientSelected with the chosen PatientUpdate.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Patient;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.PatientSelection
{
    public interface IPatientSelectionViewModel : IViewModel, INotifyPropertyChanged
    {
        event EventHandler<PatientUpdate> PatientSelected;
    }
}
