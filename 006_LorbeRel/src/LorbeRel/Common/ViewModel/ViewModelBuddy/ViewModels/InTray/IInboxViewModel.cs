using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;

using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.BuddyCommon;
using TordeNia.DataAccess.InTray;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for Inbox view model that is shared with clinical systems.
    /// Refer to InboxViewModel for indivudal properties descriptions. 
    /// </summary>
    public interface IInboxViewModel : IViewModel, INotifyPropertyChanged, ICleanable
    {
        ObservableCollection<IConversationViewModel> Conversations { get; }

        IConversationViewModel SelectedConversation { get; set; }

        /// <summary>
        /// MessageFilter and ConversationStatusFilter are separate settings with separate types.
        /// </summary>
        ConversationFilter MessageFilter { get; set; }

        ConversationStatusFilter ConversationStatusFilter { get; set; }

        ICommand RefreshConversationsCommand { get; }

        /// <summary>
        /// Creates the window; SetView and UnsetView attach and detach a window.
        /// </summary>
        Window CreateNativeView();

        void SetView(Window window);

        /// <summary>
        /// Takes no window, so it detaches whatever SetView last attached.
        /// </summary>
        void UnsetView();
    }
}
