/*
 * Contract for an attachment item whose settable selection state is announced through
 * property-change notifications.
 */
using TordeNia.ClinicalSystems;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IClinicalSystemAttachment : INotifyPropertyChanged 
    {
        bool IsSelected { get; set; }
        event PropertyChangedEventHandler PropertyChanged;
    }
}
