/*
 * Asynchronous yes/no prompts that return true or false. The owner is given either as a view model
 * or as a WPF Window, and the caller supplies one or two button captions.
 */
using TordeNia.Widget.Common.ViewModels;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.Widget.Common.UserConfirmation
{
	public interface IUserConfirmationProvider
	{
		Task<bool> ConfirmAsync(IViewModel targetViewModel, string message, string yes, string no);
		Task<bool> ConfirmAsync(IViewModel targetViewModel, string message, string yes);
		Task<bool> ConfirmAsync(Window owningWindow, string message, string yes);
	}
}
