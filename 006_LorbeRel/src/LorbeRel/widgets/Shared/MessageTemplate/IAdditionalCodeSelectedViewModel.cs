/*
 * Contract for a notifying view model holding one coded term with a note; it raises an event when
 * the code is deleted and another carrying the note string when the note changes.
 */
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.MessageTemplates
{
    public interface IAdditionalCodeSelectedViewModel : IViewModel, INotifyPropertyChanged
    {
        CodedTerm Code { get; set; }
        string Note { get; set; }
        event EventHandler CodeDeleted;
        event EventHandler<string> NoteChanged;
    }
}
