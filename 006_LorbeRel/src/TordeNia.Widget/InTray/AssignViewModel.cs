/*
 * Backs an assignment picker where the user types into a search box, picks a team or user from a
 * filtered drop-down list, writes a note, and then raises an event carrying the note and the
 * chosen entry. Items supplies the raw teams and users. RefreshUsersAndTeams must run after Items
 * is set, because it creates the TriageUsersAndTeams collection that RefreshItems clears and
 * refills on every change to SelectedItemText. Picking an entry writes its name back into the
 * search text, closes the drop-down and re-evaluates CanExecuteAssign. A note over the length
 * limit blocks the assign command.
 */
using TordeNia.Common;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.InTray
{
    public partial class AssignViewModel : ViewModelBase, IAssignViewModel
    {
        /// <summary>
        /// A note longer than this many characters sets HasNoteInputError, which makes
        /// CanExecuteAssign false.
        /// </summary>
        private const int CommentLengthThreshold = 250;

        /// <summary>
        /// Raised by the assign command with the note text and the selected entry; the listener
        /// performs the assignment itself.
        /// </summary>
        public event EventHandler<AssignRequestArgs> AssignViewAssignTriage;
        /// <summary>
        /// Raised by the cancel command before the view model clears its own note and selection.
        /// </summary>
        public event EventHandler AssignViewRequestClose;

        public ICommand AssignCommand { get; }
        public ICommand CancelEditCommand { get; }
        public ICommand ResetCommand { get; }

        public UsersAndTeamsResponse Items { get; set; }
        /// <summary>
        /// Flat list for the drop-down: a TriageEntityCategory header is followed by its
        /// TriageEntity rows, with teams before users. RefreshUsersAndTeams replaces it with a new
        /// instance, while RefreshItems clears and refills the existing one.
        /// </summary>
        public ObservableCollection<ITriageEntity> TriageUsersAndTeams { get; set; }

        private bool _isDropDownOpen;
        private string _assignCommentText;
        private ITriageEntity _selectedItem;
        private string _selectedItemText;
        private string _noteInputStatus;
        private bool _hasNoteInputError;

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;

            set => SetProperty(ref _isDropDownOpen, value);
        }

        public string AssignCommentText
        {
            get => _assignCommentText;

            set
            {
                SetProperty(ref _assignCommentText, value);
                OnPropertyChanged(nameof(AssignCommentText));

                // Validation runs after the value is stored, so it reads the new text.
                ValidateNoteInput();
            }
        }

        public ITriageEntity SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    // A null value is ignored, so this setter cannot clear the selection. Reset
                    // and the commands clear the backing field directly instead.
                    if (value != null)
                    {
                        SetProperty(ref _selectedItem, value);
                        if (_selectedItem != null)
                        {
                            // Assigning the text runs the SelectedItemText setter, which reopens
                            // the drop-down and refilters the list. The drop-down is therefore
                            // closed only after this line. A header entry yields a null name here,
                            // which shows the full list.
                            SelectedItemText = (_selectedItem as TriageEntity)?.Name;
                        }

                        IsDropDownOpen = false;

                        OnPropertyChanged(nameof(SelectedItemText));
                        OnPropertyChanged(nameof(CanExecuteAssign));
                    }
                }
            }
        }

        public string SelectedItemText
        {
            get => _selectedItemText;
            set
            {
                // Only an empty string triggers Reset; null skips it. Reset itself assigns null
                // here, so this branch does not recurse.
                if (value == string.Empty)
                {
                    Reset();
                }
                SetProperty(ref _selectedItemText, value);
                // Any change to the text opens the drop-down so the filtered results are visible.
                if (!IsDropDownOpen)
                {
                    IsDropDownOpen = true;
                }

                // RefreshItems needs both Items and TriageUsersAndTeams to be set, which
                // RefreshUsersAndTeams ensures.
                RefreshItems();
            }
        }

        public bool HasNoteInputError
        {
            get => _hasNoteInputError;
            private set
            {
                SetProperty(ref _hasNoteInputError, value);
            }
        }

        public string NoteInputStatus
        {
            get => _noteInputStatus;
            private set
            {
                SetProperty(ref _noteInputStatus, value);
            }
        }
        /// <summary>
        /// Builds the unfiltered list from Items, which must not be null. It clears the selection
        /// through the backing fields, bypassing the SelectedItemText setter and its drop-down
        /// opening and refiltering. A header is added only for a team or user list that is non-null
        /// and non-empty.
        /// </summary>
        public void RefreshUsersAndTeams()
        {
            _selectedItem = null;
            _selectedItemText = null;
            OnPropertyChanged(nameof(SelectedItemText));
            // The old collection is replaced, so the change notification at the end is what makes
            // bound views pick up the new one.
            TriageUsersAndTeams = new ObservableCollection<ITriageEntity>();

            if (Items.Teams != null)
            {
                if (Items.Teams.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                    foreach (Team team in Items.Teams)
                    {
                        TriageEntity entity = new TriageEntity();
                        entity.Name = team.Name;
                        entity.Id = team.Id;
                        entity.IsTeam = true;
                        TriageUsersAndTeams.Add(entity);
                    }
                }
            }

            if (Items.Users != null)
            {
                if (Items.Users.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                    foreach (User userRef in Items.Users)
                    {
                        TriageEntity entity = new TriageEntity();
                        entity.Name = userRef.Name;
                        entity.Id = userRef.Id;
                        TriageUsersAndTeams.Add(entity);
                    }
                }
            }

            OnPropertyChanged(nameof(TriageUsersAndTeams));
        }

        /// <summary>
        /// A header entry is not a TriageEntity, so picking one never enables assign.
        /// </summary>
        public bool CanExecuteAssign => SelectedItem is TriageEntity && !HasNoteInputError;

        private bool CanExecuteAssignCommand(object parameter)
        {
            return CanExecuteAssign;
        }

        private async Task ExecuteAssignCommand()
        {
            AssignRequestArgs args = new AssignRequestArgs() { Message = AssignCommentText, Assignee = SelectedItem };

            AssignViewAssignTriage?.Invoke(this, args);
            // Setting the note to empty reruns validation, which clears HasNoteInputError because
            // a length of 0 is within the limit.
            AssignCommentText = string.Empty;
            // The backing field is cleared because the SelectedItem setter ignores null.
            // SelectedItemText keeps the previous name.
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
        }

        private async Task ExecuteCancelEditCommand()
        {
            // Listeners receive the close request before the note and selection are cleared.
            AssignViewRequestClose?.Invoke(this, EventArgs.Empty);

            IsDropDownOpen = false;
            AssignCommentText = string.Empty;
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
        }

        private void ExecuteReset(object obj)
        {
            Reset();
        }

        /// <summary>
        /// Clears the selection and the search text. Assigning null to SelectedItemText opens the
        /// drop-down and refills the full, unfiltered list.
        /// </summary>
        public void Reset()
        {
            _selectedItem = null;
            OnPropertyChanged(nameof(SelectedItem));
            SelectedItemText = null;
            OnPropertyChanged(nameof(CanExecuteAssign));
        }

        public AssignViewModel()
        {
            // Only assign has a can-execute check; cancel and reset are always enabled.
            AssignCommand = new RelayCommand(async o => await ExecuteAssignCommand(), CanExecuteAssignCommand);
            CancelEditCommand = new RelayCommand(async o => await ExecuteCancelEditCommand());
            ResetCommand = new RelayCommand(ExecuteReset);
        }

        private void RefreshItems()
        {
            TriageUsersAndTeams.Clear();

            // Null or empty search text shows every team and user. Otherwise only names containing
            // the text, ignoring case, are shown. For example, "an" matches "Planning" and "Dan".
            if (string.IsNullOrEmpty(SelectedItemText))
            {
                if (Items.Teams != null)
                {
                    if (Items.Teams.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                        Items.Teams.ForEach(item =>
                        {
                            TriageEntity entity = new TriageEntity();
                            entity.Name = item.Name;
                            entity.Id = item.Id;
                            entity.IsTeam = true;
                            TriageUsersAndTeams.Add(entity);
                        });
                    }
                }

                if (Items.Users != null)
                {
                    if (Items.Users.Count > 0)
                    {
                        TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                        Items.Users.ForEach(item =>
                        {
                            TriageEntity entity = new TriageEntity();
                            entity.Name = item.Name;
                            entity.Id = item.Id;
                            TriageUsersAndTeams.Add(entity);
                        });
                    }
                }
            }
            else
            {
                // Matches are collected first so that a group header is added only when the group
                // has at least one match.
                List<TriageEntity> _teams = new List<TriageEntity>();
                List<TriageEntity> _users = new List<TriageEntity>();

                if (Items.Teams != null)
                foreach (Team team in Items.Teams)
                {
                    if (team.Name.IndexOf(SelectedItemText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        TriageEntity entity = new TriageEntity();
                        entity.Name = team.Name;
                        entity.Id = team.Id;
                        entity.IsTeam = true;
                        _teams.Add(entity);
                    }
                }

                if (_teams.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                    _teams.ForEach(ti => 
                    { 
                        TriageUsersAndTeams.Add(ti); 
                    });
                }

                if (Items.Users != null)
                foreach (User user in Items.Users)
                {
                    if (user.Name.IndexOf(SelectedItemText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        TriageEntity entity = new TriageEntity();
                        entity.Name = user.Name;
                        entity.Id = user.Id;
                        _users.Add(entity);
                    }
                }

                if (_users.Count > 0)
                {
                    TriageUsersAndTeams.Add(new TriageEntityCategory() { CategoryName = "Assign to" });

                    _users.ForEach(ti =>
                    {
                        TriageUsersAndTeams.Add(ti);
                    });
                }
            }
        }

        private async void ValidateNoteInput()
        {
            // Null text leaves the previous error flag and status unchanged.
            if (AssignCommentText == null)
            {
                return;
            }
            // For example, 260 characters gives an error and a status figure of 10 (260 minus
            // 250). At exactly 250 characters the note is still valid.
            HasNoteInputError = AssignCommentText.Length > CommentLengthThreshold;

            if (HasNoteInputError)
            {
                NoteInputStatus = $"Please add a note ({AssignCommentText.Length - CommentLengthThreshold}" +
                                  $" more characters required)";
            }
            else
            {
                // This message is shown whenever the note is within the limit, including when it
                // is empty, and it reports the current length.
                NoteInputStatus = $"Please ensure note is more than {AssignCommentText.Length} characters";
            }
        }
    }
}
