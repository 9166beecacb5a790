using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// A message of a conversation view model as the source of a patient record update.
    /// </summary>
    public interface IMessageVieModelToSourceMapper : IConversationMessageSource
    {
    }
}
