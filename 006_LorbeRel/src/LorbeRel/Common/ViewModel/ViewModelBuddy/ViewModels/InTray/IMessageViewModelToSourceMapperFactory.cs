namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for MessageViewModelToSourceMapperFactory which is used to create a IMessageViewModel object
    /// </summary>
    public interface IMessageViewModelToSourceMapperFactory
    {
        /// <summary>
        /// Returns a mapper bound to the given view model.
        /// </summary>
        IMessageVieModelToSourceMapper Get(IMessageViewModel viewModel);
    }
}
