/*
 * A view model for one selected coded term and its free-text note. It acts on neither: the delete
 * command raises CodeDeleted, and each note edit raises NoteChanged with the text. Subscribers
 * decide what removal or saving means.
 */
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using System;
using System.Windows.Input;

namespace TordeNia.Widget.MessageTemplates
{
    public class AdditionalCodeSelectedViewModel : ViewModelBase, IAdditionalCodeSelectedViewModel
    {
        private CodedTerm _code;
        private string _note;

        public AdditionalCodeSelectedViewModel()
            => DeleteCodeCommand = new RelayCommand(ExecuteDeleteCode);

        public CodedTerm Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        /// <summary>
        /// Note skips SetProperty, so NoteChanged fires on every assignment, including an unchanged
        /// value.
        /// </summary>
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                RaiseNoteChanged();
            }
        }

        public ICommand DeleteCodeCommand { get; }

        public event EventHandler CodeDeleted;
        public event EventHandler<string> NoteChanged;

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        private void ExecuteDeleteCode(object obj)
            => CodeDeleted?.Invoke(this, EventArgs.Empty);

        private void RaiseNoteChanged()
            => NoteChanged?.Invoke(this, Note);
    }
}
