/*
 * Contract for an asynchronously initialised slot-type window model exposing the selected slot,
 * appointment type and friendly name, an integer list of selected clinicians toggled one at a
 * time, and a validity flag.
 */
using TordeNia.DataAccess.Selfbook;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public interface ISelfBookSlotTypeWindowModel
    {
        Task InitializeAsync();
        SlotType SelectedItem { get; }
        string FriendlyAppointmentName { get; }
        SelfbookAppointmentType SelectedAppointmentType { get; }

        List<int> SelectedClinicians { get; }

        bool IsValid { get; }

        void ToggleClinincianSelection(Clinician item);
    }
}
