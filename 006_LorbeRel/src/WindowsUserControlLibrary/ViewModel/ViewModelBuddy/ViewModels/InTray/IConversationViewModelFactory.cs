using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for factory to create a Conversation View Model.
    /// </summary>
    public interface IConversationViewModelFactory<T, T2, T3>
    {
        /// <summary>
        /// Generic over result, conversation and filter types, with no constraints on them.
        /// </summary>
        T Get(T2 conversation, T3 conversationStatusFilter);
    }
}
