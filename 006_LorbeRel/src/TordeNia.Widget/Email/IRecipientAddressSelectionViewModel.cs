/*
 * Holds the selected recipient and lets callers add a typed-in recipient or Reset; events announce
 * recipient, template and item list changes.
 */
using TordeNia.DataAccess.Contacts;
using System;
using System.Windows;

namespace TordeNia.Widget.Email
{
	public interface IRecipientAddressSelectionViewModel
	{
		IRecipient SelectedItem { get; set; }
		event EventHandler<RecipientViewModel> RecipientChanged;
		event EventHandler TemplateReset;
		event EventHandler ItemsChanged;

		void Reset();
		Window OwningWindow { get; set; }
		void AddManualRecipient(string recipient);
	}
}
