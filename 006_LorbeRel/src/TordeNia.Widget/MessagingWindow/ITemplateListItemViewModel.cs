namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Same members as MessageTemplates.IMessageTemplateListItemViewModel, but a distinct type.
    /// </summary>
    public interface ITemplateListItemViewModel
    {
        /// <summary>
        /// The name to display for this item.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Indicates whether this item is enabled for selection or not.
        /// </summary>
        bool IsEnabled { get; }
    }
}
