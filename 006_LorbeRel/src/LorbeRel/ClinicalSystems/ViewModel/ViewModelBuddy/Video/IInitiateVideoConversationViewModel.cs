using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TordeNia.Widget.Video
{
    public interface IInitiateVideoConversationViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        Task Prepopulate(string patientId, string messageText, string originalMessageId, string originalMessageDate);
    }
}
