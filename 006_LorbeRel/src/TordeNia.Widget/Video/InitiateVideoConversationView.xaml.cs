/*
 * Code-behind for the initiate-video-conversation view: builds its XAML content, then passes the
 * supplied view model to Initialise.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Video
{
    using TordeNia.Utility.Extensions;

    public partial class InitiateVideoConversationView : UserControl
    {
        public InitiateVideoConversationView(IInitiateVideoConversationViewModel viewModel)
        {
            this.InitializeComponent();
            this.Initialise(viewModel);
        }
    }
}
