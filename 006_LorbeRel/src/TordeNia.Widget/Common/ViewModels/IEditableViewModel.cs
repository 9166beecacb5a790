/*
 * View model with a settable editing-mode flag, a read-only edited flag and an IsEditedChanged
 * event.
 */
using System;
using System.ComponentModel;

namespace TordeNia.Widget.Common.ViewModels
{
	public interface IEditableViewModel : IViewModel, INotifyPropertyChanged
	{
		bool IsEditing { get; set; }
		bool IsEdited { get;  }
		event EventHandler IsEditedChanged;
	}
}
