/*
 * Holds a ChannelType string as a dependency property, which PhoneNumberValidationRule reads to
 * choose its check.
 */
using System.Windows;

namespace TordeNia.Widget.ValidationRules
{
	public class Wrapper : DependencyObject
	{
		public static readonly DependencyProperty ChannelTypeProperty = DependencyProperty.Register("ChannelType",
			typeof(string), typeof(Wrapper), new FrameworkPropertyMetadata(default(string)));

		public string ChannelType { get { return (string)GetValue(ChannelTypeProperty); } set { SetValue(ChannelTypeProperty, value); } }
	}
}
