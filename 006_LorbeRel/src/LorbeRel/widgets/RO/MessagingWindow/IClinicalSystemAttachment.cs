using TordeNia.ClinicalSystems;
using TordeNia.Widget.Common.DataModel;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IClinicalSystemAttachment : INotifyPropertyChanged 
    {
        bool IsSelected { get; set; }
        event PropertyChangedEventHandler PropertyChanged;
    }
}
