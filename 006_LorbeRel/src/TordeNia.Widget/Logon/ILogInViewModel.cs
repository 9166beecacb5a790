/*
 * Username and password login view model with an authentication error flag and a Finished event.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.Logon
{
	public interface ILogInViewModel : IViewModel, INotifyPropertyChanged
	{
		string Password { get; set; }
		string UserName { get; set; }
		bool IsAuthenticationError { get; set; }

		event EventHandler<EventArgs> Finished;
	}
}
