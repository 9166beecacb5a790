/*
 * Contract for the editable, disposable patient details view model. It exposes the patient's name,
 * id and a combined name, age and gender text, together with consent and its text, the contact
 * channel in use and the list of allowed channels. The selected channel, the contact details and
 * the auto-refresh flag are settable. Besides property-change notifications, it raises events for
 * phone change, out-of-sync, not-in-connect and contact-channel change.
 */
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IPatientDetailsViewModel : IEditableViewModel, IViewModel, INotifyPropertyChanged, IDisposable
    {
        string PatientName { get; }
        string PatientId { get; }
        string PatientNameAgeGender { get; }


        PatientContactChannel PatientContactChannel { get; set; }

        List<PatientContactChannel> AllowedPatientContactChannels { get; set; }

        void RefreshCommunicationChannels();

        string PatientContactDetails { get; set; }
        /// <summary>
        /// Nullable, so consent may have no value at all.
        /// </summary>
        ClinicalSystemConsent? Consent { get; }
        string ConsentText { get; }

        bool IsRefreshing { get; }

        bool CanAutoRefresh { get; set; }


        void Initialize();
        void UpdatePatientDetalis();

        ICommunicationChannel SelectedCommunicationChannel { get; set; }

        event EventHandler PatientPhoneChanged;
        event EventHandler PatientOutOfSync;
        event EventHandler PatientNotInConnect;
        event EventHandler PatientContactChannelChanged;
    }
}
