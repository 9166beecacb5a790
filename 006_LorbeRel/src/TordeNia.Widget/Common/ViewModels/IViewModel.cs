/*
 * Base view model contract: an input-enabled flag plus an owning WPF Window, which can be set
 * through the property or through SetWindow.
 */
using System.ComponentModel;
using System.Windows;

namespace TordeNia.Widget.Common.ViewModels
{
	public interface IViewModel : INotifyPropertyChanged
	{
		bool IsInputEnabled { get; set; }
		Window OwningWindow { get; set; }
		void SetWindow(Window window);
	}
}
