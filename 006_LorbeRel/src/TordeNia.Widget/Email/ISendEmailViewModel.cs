/*
 * Email composition view model. InitializeAsync sets it up, and Prepopulate fills it from a
 * patient id, the message text and the original message's id, date and recipient. It offers three
 * attachment commands and a window title with a change event, and it is both disposable and
 * cleanable.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Email
{
	public interface ISendEmailViewModel : IViewModel, INotifyPropertyChanged, IDisposable, ICleanable
	{
		string WindowTitle { get; }
		event EventHandler WindowTitleChanged;

		ICommand AttachFileFromClinicalSystemCommand { get; }
		ICommand AttachFileFromDesktopCommand { get; }
		ICommand AttachPatientCareSummaryCommand { get; }

		Task InitializeAsync();
		Task Prepopulate(string patientId, string messageText, string originalMessageId, string originalMessageDate, string originalRecipient);
	}
}
