using System.Windows.Controls;

namespace TordeNia.Widget.Email
{
	/// <summary>
	/// Interaction logic for EmailSubjectView.xaml
	/// </summary>
	public partial class EmailSubjectView : UserControl
	{
		public EmailSubjectView()
		{
			// Loads the XAML; named elements stay null until this has run.
			InitializeComponent();
		}
	}
}
