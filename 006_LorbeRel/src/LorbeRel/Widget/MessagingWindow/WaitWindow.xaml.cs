using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
	// Wait window class. Takes a message to display whilst the user/system waits.
	public partial class WaitWindow : Window
	{
		public WaitWindow(string message)
		{
			InitializeComponent();
			// This must come after InitializeComponent, which creates MessageTextBox.
			MessageTextBox.Text = message;
		}
	}
}
