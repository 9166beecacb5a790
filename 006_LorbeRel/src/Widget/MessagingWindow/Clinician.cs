/*
 * Holds one clinician's id, name and free slot count as a bindable item. Only IsSelected raises
 * PropertyChanged, and it does so on every set, even when the value is unchanged.
 */
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public class Clinician : IClinicianSearch, INotifyPropertyChanged
    {
        private bool _isSelected;

        public Clinician()
        {
        }

        public int Id { get; set; }
        public string ClinicianName { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public int AvailableSlots { get; set; }
        /// <summary>
        /// True for any positive count, so zero or a negative count gives false. It raises no
        /// change notice, so bindings see a new value only when they read it again.
        /// </summary>
        public bool AnySlotsAvailable => AvailableSlots > 0;

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
