/*
 * Note entry: it holds the note text and raises events to add the note, passing the text, or to
 * close.
 */
using System;

namespace TordeNia.Widget.InTray.Triage
{
	public interface IAddNoteViewModel
	{
		event EventHandler<string> AddNoteViewAddNote;
		event EventHandler AddNoteViewRequestClose;

		string NewNoteText { get; set; }
	}
}
