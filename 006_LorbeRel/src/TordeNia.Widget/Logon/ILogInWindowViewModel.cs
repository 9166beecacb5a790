/*
 * Login window model that switches between LogInMode values and holds the username and back-button
 * visibility; HandleActiveAccountSelection handles account picking, and Finished signals the end.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.Logon
{
	public interface ILogInWindowViewModel : IViewModel, INotifyPropertyChanged, ICleanable
	{
		LogInMode LoginMode { get; set; }
		string UserName { get; set; }
		bool IsBackButtonVisible { get; set; }

		event EventHandler<EventArgs> Finished;
		void HandleActiveAccountSelection();
	}
}
