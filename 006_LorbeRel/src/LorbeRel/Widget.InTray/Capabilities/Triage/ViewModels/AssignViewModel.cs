/*
 * Backs a WPF panel where the user picks a team or individual from a grouped list and writes a
 * note of up to 250 characters. RefreshUsersAndTeams flattens Items into TriageUsersAndTeams,
 * putting a "Teams" or "Individuals" header row before each non-empty group, and RefreshItems
 * rebuilds that list filtered by SelectedItemText. Picking an entry copies its name into
 * SelectedItemText, and every note change is checked for length. Assign is enabled only while a
 * TriageEntity is selected and the note has no error. Assign and cancel raise events for the host
 * to act on, then clear the note and selection.
 */
using System.Windows.Input;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class AssignViewModel : ViewModelBase, IAssignViewModel
    {
        #region Constructor

        public AssignViewModel()
        {
            AssignCommand = new RelayCommand(
                async _ => await ExecuteAssignCommand(),
                CanExecuteAssignCommand);
            CancelEditCommand = new RelayCommand(
                async _ => await ExecuteCancelEditCommand());
            ResetCommand = new RelayCommand(ExecuteReset);
        }

        #endregion

        #region IAssignViewModel implementation

        /// <summary>
        /// Raised by the assign command with the note and chosen entry; this class performs no
        /// assignment itself.
        /// </summary>
        public event EventHandler<AssignTriageRequestArgs> AssignViewAssignTriage;
        public event EventHandler AssignViewRequestClose;

        public ICommand AssignCommand { get; }

        public ICommand CancelEditCommand { get; }

        public ICommand ResetCommand { get; }
        /// <summary>
        /// Source data read by RefreshUsersAndTeams and RefreshItems; reassigning it changes
        /// nothing shown until one of them runs.
        /// </summary>
        public TriageUsersAndTeams Items { get; set; }
        private ITriageEntity _selectedItem;
        /// <summary>
        /// Mix of header rows and selectable entries. RefreshUsersAndTeams replaces it, while
        /// RefreshItems clears it in place.
        /// </summary>
        public ObservableCollection<ITriageEntity> TriageUsersAndTeams { get; set; }

        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set => SetProperty(ref _isDropDownOpen, value);
        }

        private string _assignCommentText;
        public string AssignCommentText
        {
            get => _assignCommentText;
            set
            {
                SetProperty(ref _assignCommentText, value);

                // Serves as a trigger for CanExecute & removal of validation error text 
                OnPropertyChanged(nameof(AssignCommentText));
                // Also runs for the resets to an empty string after assign or cancel, which clear
                // the error and set the status to "Characters: [0]".
                ValidateNoteInput();
            }
        }

        public ITriageEntity SelectedItem
        {
            get => _selectedItem;
            set
            {
                // A null value is ignored entirely, so clearing the selection has to go through
                // the field, as Reset and the command handlers do.
                if (_selectedItem != value)
                {
                    // On selection of the 'splitter' item do nothing.
                    if (value != null)
                    {
                        SetProperty(ref _selectedItem, value);
                        if (_selectedItem != null)
                        {
                            // If the entry is not a TriageEntity or has no name, this yields an
                            // empty string, and SelectedItemText's setter then calls Reset, which
                            // nulls the selection just made.
                            SelectedItemText = $"{(_selectedItem as TriageEntity)?.Name}";
                        }

                        IsDropDownOpen = _isDropDownOpen == true;
                        OnPropertyChanged(nameof(SelectedItem));
                        OnPropertyChanged(nameof(AssignCommentText));
                    }
                }
            }
        }

        private string _selectedItemText;
        public string SelectedItemText
        {
            get => _selectedItemText;
            set
            {
                // Empty text means the box was cleared. Reset nulls the selection and sets this
                // property to null, which does not recurse because null is not string.Empty; the
                // outer call then stores the empty string.
                if (value == string.Empty)
                {
                    Reset();
                }

                SetProperty(ref _selectedItemText, value);
                if (!HasNoteInputError)
                {
                    IsDropDownOpen = _isDropDownOpen == true;
                }

                // Asks WPF to re-query commands' CanExecute so the assign command follows the
                // current selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private string _noteInputStatus;
        public string NoteInputStatus
        {
            get => _noteInputStatus;
            private set => SetProperty(ref _noteInputStatus, value);
        }

        private bool _hasNoteInputError;
        public bool HasNoteInputError
        {
            get => _hasNoteInputError;
            private set => SetProperty(ref _hasNoteInputError, value);
        }

        #endregion

        #region IAssignViewModel implementation

        public void RefreshUsersAndTeams()
        {
            // A new instance rather than a cleared one, so bindings pick it up only through the
            // notification at the end.
            TriageUsersAndTeams = new ObservableCollection<ITriageEntity>();

            // A group gets its header only when it has members; if Items is null or both lists are
            // empty the result is empty. For example, 2 teams and 3 users give 7 rows: header, 2
            // teams, header, 3 users.
            if (Items?.Teams is { Count: > 0 })
            {
                if (Items.Teams.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Teams" });
                    foreach (var item in Items.Teams)
                    {
                        TriageUsersAndTeams.Add(new TriageEntity { Id = item.Id, Name = item.Name, IsTeam = true });
                    }
                }
            }

            if (Items?.Users is { Count: > 0 })
            {
                if (Items.Users.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Individuals" });
                    foreach (var item in Items.Users)
                    {
                        TriageUsersAndTeams.Add(new TriageEntity { Id = item.Id, Name = item.Name });
                    }
                }
            }

            OnPropertyChanged(nameof(TriageUsersAndTeams));
        }

        #endregion

        #region Private methods

        private async Task ExecuteAssignCommand()
        {
            AssignTriageRequestArgs args = new AssignTriageRequestArgs
            {
                Message = AssignCommentText,
                Assignee = SelectedItem
            };

            // Handlers run before the fields below are cleared, so they see the values as they
            // were.
            AssignViewAssignTriage?.Invoke(this, args);

            // Reset fields if assign is clicked
            AssignCommentText = string.Empty;
            // Set through the field because the SelectedItem setter ignores null. SelectedItemText
            // is left unchanged.
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
        }

        private async Task ExecuteCancelEditCommand()
        {
            AssignViewRequestClose?.Invoke(this, EventArgs.Empty);

            // Reset fields if cancel is clicked
            AssignCommentText = string.Empty;
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
        }

        private bool CanExecuteAssignCommand(object parameter)
        {
            // Any entry that is not a TriageEntity cannot be assigned, and a note over 250
            // characters blocks assignment.
            return SelectedItem is TriageEntity && !HasNoteInputError;
        }

        private void ExecuteReset(object obj)
        {
            Reset();
        }

        /// <summary>
        /// Clears the selection and its text but not the note.
        /// </summary>
        public void Reset()
        {
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
            SelectedItemText = null;
            OnPropertyChanged(nameof(AssignCommentText));
        }

        private void RefreshItems()
        {
            // Clearing keeps the same bound instance, but throws if RefreshUsersAndTeams has not
            // created the collection yet.
            TriageUsersAndTeams.Clear();

            if (string.IsNullOrEmpty(SelectedItemText))
            {
                if (Items?.Teams is { Count: > 0 })
                {
                    if (Items.Teams.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Teams" });
                        Items.Teams.ForEach(s => TriageUsersAndTeams.Add(new TriageEntity
                        {
                            Id = s.Id,
                            Name = s.Name,
                            IsTeam = true
                        }));
                    }
                }
                if (Items?.Users is { Count: > 0 })
                {
                    if (Items.Users.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Individuals" });
                        Items.Users.ForEach(s => TriageUsersAndTeams.Add(new TriageEntity
                        {
                            Id = s.Id,
                            Name = s.Name
                        }));
                    }
                }
            }
            else
            {
                var teams = new List<TriageEntity>();
                var users = new List<TriageEntity>();

                if (Items?.Teams is { Count: > 0 })
                {
                    foreach (var item in Items.Teams)
                    {
                        // Case-insensitive substring match: text "de" keeps "Design" and "Code
                        // Review" but drops "Sales".
                        if (item.Name.ToLower().Contains(SelectedItemText.ToLower()))
                            teams.Add(new TriageEntity
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    IsTeam = true
                                });
                    }

                    // Matches are gathered first so the header is added only when at least one
                    // team matched.
                    if (teams.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Teams" });
                        teams.ForEach(ti => TriageUsersAndTeams.Add(ti));
                    }
                }

                if (Items?.Users is { Count: > 0 })
                {
                    foreach (var item in Items.Users)
                    {
                        if (item.Name.ToLower().Contains(SelectedItemText.ToLower()))
                            users.Add(new TriageEntity
                                {
                                    Id = item.Id,
                                    Name = item.Name
                                });
                    }

                    if (users.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory { CategoryName = "Individuals" });
                        users.ForEach(ti => TriageUsersAndTeams.Add(ti));
                    }
                }
            }
        }

        private async void ValidateNoteInput()
        {
            // A null note leaves the previous status and error flag untouched.
            if (AssignCommentText == null)
                return;

            // A 260-character note sets the error and shows "Characters over the limit: [10]"; 250
            // or fewer shows the plain count.
            HasNoteInputError = AssignCommentText.Length > 250;
            if (HasNoteInputError)
            {
                NoteInputStatus = $"Characters over the limit: [{AssignCommentText.Length - 250}]";
            }
            else
            {
                NoteInputStatus = $"Characters: [{AssignCommentText.Length}]";
            }
        }

        #endregion

    }
}
