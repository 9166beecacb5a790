/*
 * Message view model for a Pq item, adding its details and its name to IMessageViewModel.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.ViewModels.InTray;
using System.ComponentModel;

namespace TordeNia.Widget.InTray
{
	public interface IPqViewModel : IMessageViewModel, IViewModel, INotifyPropertyChanged
	{
		PqDetails PqDetails { get; }
		string PqName { get; }
	}
}
