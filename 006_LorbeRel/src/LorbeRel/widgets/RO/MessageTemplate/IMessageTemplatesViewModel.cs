/*
 * Contract for a notifying view model whose pending data can be cleared asynchronously, with the
 * outcome reported as a bool.
 */
using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessageTemplates
{
    public interface IMessageTemplatesViewModel : IViewModel, INotifyPropertyChanged
    {
        Task<bool> ClearDownPendingDataAsync();
    }
}
