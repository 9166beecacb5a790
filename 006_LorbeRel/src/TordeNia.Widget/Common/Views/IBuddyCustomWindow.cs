/*
 * Window contract that exposes its inner WPF content element.
 */
using System.Windows;

namespace TordeNia.Widget.Common.Views
{
	public interface IBuddyCustomWindow
	{
		UIElement InnerContent { get; }
	}
}
