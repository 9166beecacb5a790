/*
 * Creates a new mapper for each view model passed to Get and keeps no state between calls.
 */
namespace TordeNia.Widget.ViewModels.InTray
{
    public class MessageViewModelToSourceMapperFactory : IMessageViewModelToSourceMapperFactory
    {
        public MessageViewModelToSourceMapperFactory() { }

        public IMessageVieModelToSourceMapper Get(IMessageViewModel viewModel)
        {
            return new MessageVieModelToSourceMapper(viewModel);
        }
    }
}
