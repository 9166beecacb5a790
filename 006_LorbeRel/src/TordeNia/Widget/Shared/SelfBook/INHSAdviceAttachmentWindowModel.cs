/*
 * Contract exposing only the selected NHS Condition.
 */
using TordeNia.DataAccess.NHS;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public interface INHSAdviceAttachmentWindowModel
    {
        Condition SelectedItem { get; }
    }
}
