using TordeNia.Widget.Common.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class ComposeMessageView : UserControl
    {
        public ComposeMessageView()
        {
            InitializeComponent();                
        }

        /// <summary>
        /// Handles Upload Attachments Button click event
        /// </summary>
        private void UploadAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes this handler is attached only to a Button, and that button must
            // carry a ContextMenu.
            Button uploadAttachmentButton = (Button)sender;

            ContextMenu uploadAttachmentContextMenu = uploadAttachmentButton.ContextMenu;

            // Show the context menu containing attachment upload options.
            uploadAttachmentContextMenu.IsOpen = true;
            // The menu is given this view's DataContext so its item bindings resolve against the
            // same view model; it is set again on every click.
            uploadAttachmentContextMenu.DataContext = DataContext;            
        }
    }
}
