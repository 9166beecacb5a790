using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
	/// <summary>
	/// Interaction logic for myGpLogoNoText.xaml
	/// </summary>
	public partial class myGpLogoNoText : UserControl
	{
		public myGpLogoNoText()
		{
			// Builds the logo from XAML; there is no colour property to change.
			InitializeComponent();
		}
	}
}
