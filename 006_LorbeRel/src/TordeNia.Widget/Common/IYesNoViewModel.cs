/*
 * Yes/no dialog view model that reports the user's choice through the Confirmed and Canceled
 * events.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.Common
{
	public interface IYesNoViewModel : IViewModel, INotifyPropertyChanged
	{
		event EventHandler Confirmed;
		event EventHandler Canceled;
	}
}
