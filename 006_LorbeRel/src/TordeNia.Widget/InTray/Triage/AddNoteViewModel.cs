/*
 * Backs a note-entry form. Every set of the note text re-runs a length check that updates an error
 * flag and a status message. The add command is enabled only when the text is non-empty and within
 * 200 characters. Adding raises an event carrying the text and then clears it, while cancelling
 * raises a close request and clears the text. Owners subscribe to these two events to receive
 * notes and to close the view.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.InTray.Triage
{
    public class AddNoteViewModel : ViewModelBase, IAddNoteViewModel
    {
        private string _newNoteText;
        private string _noteInputStatus;
        private bool _hasNoteInputError;
        public AddNoteViewModel()
        {
            AddNoteCommand = new RelayCommand(async (_) =>
            {
                await ExecuteAddNoteCommand();
            }, CanExecuteAddNoteCommand);
            CancelEditCommand = new RelayCommand(async (_) =>
            {
                await ExecuteCancelEditCommand();
            });
        }

        public event EventHandler<string> AddNoteViewAddNote;
        public event EventHandler AddNoteViewRequestClose;
        public TriageUsersAndTeams Items { get; set; }
        public string AssignCommentText { get; set; }
        public ICommand AddNoteCommand { get; }
        public ICommand CancelEditCommand { get; }
        private async Task ExecuteCancelEditCommand()
        {
            AddNoteViewRequestClose?.Invoke(this, EventArgs.Empty);
            NewNoteText = string.Empty;
        }
        /// <summary>
        /// The event fires before the text is cleared, so handlers receive the entered note.
        /// Clearing re-runs validation, which resets the error flag.
        /// </summary>
        private async Task ExecuteAddNoteCommand()
        {
            AddNoteViewAddNote?.Invoke(this, NewNoteText);
            NewNoteText = string.Empty;
        }

        private bool CanExecuteAddNoteCommand(object arg)
        {
            return !string.IsNullOrEmpty(this.NewNoteText) && !this.HasNoteInputError;
        }

        public string NewNoteText { get => _newNoteText;
            set
            {
                SetProperty(ref _newNoteText, value);
                OnPropertyChanged(nameof(NewNoteText));
                // Validation runs after the value is stored, so the error flag reflects the new
                // text. For example, 205 characters sets the error, and the status asks to remove
                // 5.
                this.ValidateNoteInput();
            }
        }

        private async void ValidateNoteInput()
        {
            // Null text leaves the previous error flag and status unchanged.
            if (this.NewNoteText == null) return;

            this.HasNoteInputError = this.NewNoteText.Length > 200;
            if (this.HasNoteInputError)
                this.NoteInputStatus = $"Notes must not exceed 200 characters, please remove {this.NewNoteText.Length - 200} characters";
            else
                this.NoteInputStatus = $"{this.NewNoteText.Length} characters remaining";
        }

        public bool HasNoteInputError { get => _hasNoteInputError; 
            private set { SetProperty(ref _hasNoteInputError, value); } }
        public string NoteInputStatus { get => _noteInputStatus;
            private set { SetProperty(ref _noteInputStatus, value); } }
    }
}
