/*
 * WPF user control that loads its XAML-declared content, then takes its view model as the data
 * context.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessageTemplates
{
	/// <summary>
	/// Interaction logic for MessageTemplatesView.xaml
	/// </summary>
	public partial class MessageTemplatesView : UserControl
	{
		public MessageTemplatesView()
		{
			InitializeComponent();
		}

		public void SetViewModel(IMessageTemplatesViewModel viewModel)
		{
			// Bindings without an explicit source resolve against this object, and child elements
			// inherit it.
			DataContext = viewModel;
		}
	}
}
