using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.Widget.MessageTemplates
{
    public interface IMessageTemplatesViewModel : IViewModel, INotifyPropertyChanged
    {
        Task<bool> ClearDownPendingDataAsync();
        void SetWindow(Window window);
    }
}
