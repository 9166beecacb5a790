/*
 * Declares a generic contract that builds a T from a T2 conversation and a conversation status
 * filter.
 */
#nullable enable
using TordeNia.ClinicalSystems.Contracts;
using TordeNia.DataAccess;
using TordeNia.DataAccess.InTray;

namespace TordeNia.Widget.ViewModels.InTray
{
    public interface IConversationViewModelFactory<T, T2>
    {
        T Get(T2 conversation, ConversationStatusFilter conversationStatusFilter);
    }
}
