/*
 * Adds a bindable selection flag to an attachment so a view can track which clinical system
 * attachments are chosen.
 */
using System.ComponentModel;
using TordeNia.Widget.TargetSystems;

namespace TordeNia.Widget.MessagingWindow
{
    public class ClinicalSystemAttachment : Attachment, IClinicalSystemAttachment, INotifyPropertyChanged
    {
        private bool _isSelected;
        
        public ClinicalSystemAttachment()
        {
        }

        public bool IsSelected
        {
            get { return _isSelected;}
            set
            {
                // PropertyChanged is raised on every assignment, even if the new value equals the
                // old one.
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
