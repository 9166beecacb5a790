/*
 * Opens the attachment button's context menu on click, handing it the view's data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Email
{
	/// <summary>
	/// Interaction logic for ComposeMessageView.xaml
	/// </summary>
	public partial class ComposeMessageView : UserControl
	{
		public ComposeMessageView()
		{
			InitializeComponent();
		}

		private void UploadAttachmentButton_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = ((Button)sender).ContextMenu;
			cm.IsOpen = true;
			// Context menus sit outside the visual tree, so they don't inherit it.
			cm.DataContext = DataContext;
		}

	}
}
