/*
 * Builds the grouped team and user list shown in the inbox search drop-down from the cached
 * `_userAndTeamsResponse`, filtering it by the typed or selected text. The `SelectedItemText`
 * setter rebuilds the list on every change, and `SelectedItem` feeds a chosen entry's name back
 * into that text, so picking an entry narrows the list to matching names. `Reset` clears the text
 * through the same setter, so the list is rebuilt before the stored selection is dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        public void RefreshUsersAndTeams()
        {
            // A new collection replaces the old one on each call, and the auto-property raises no
            // change notice itself, so views learn of it only through the explicit notification at
            // the end.
            UsersAndTeams = new ObservableCollection<IUserSearchItem>();

            // Without a loaded response the list stays empty.
            if (_userAndTeamsResponse == null)
                return;

            // Empty or null text lists every team and user. Otherwise a name is kept when it
            // contains the text, ignoring case: "an" keeps "Planning" and "Dan".
            if (string.IsNullOrEmpty(SelectedItemText))
            {
                if (_userAndTeamsResponse.Teams != null)
                {
                    int numOfteams = _userAndTeamsResponse.Teams.Count();
                    if (numOfteams > 0)
                    {
                        // A category header is added only when at least one entry will follow it.
                        var category = new UserCategory { CategoryName = "TEAMS" };
                        UsersAndTeams.Add(category);

                        foreach (var team in _userAndTeamsResponse.Teams)
                        {
                            var item = new UserItem { Id = team.Id, Name = team.Name, IsTeam = true };
                            UsersAndTeams.Add(item);
                        }
                    }
                }

                if (_userAndTeamsResponse.Users != null)
                {
                    if (_userAndTeamsResponse.Users.Count() > 0)
                    {
                        var category = new UserCategory { CategoryName = "USERS" };
                        UsersAndTeams.Add(category);

                        foreach (var user in _userAndTeamsResponse.Users)
                        {
                            var item = new UserItem { Id = user.Id, Name = user.Name };
                            UsersAndTeams.Add(item);
                        }
                    }
                }
            }
            else
            {
                // Matches are gathered first so that a header is written only for a group with at
                // least one match.
                var teamsToAdd = new List<IUserSearchItem>();
                var usersToAdd = new List<IUserSearchItem>();

                if (_userAndTeamsResponse.Teams != null)
                foreach (var team in _userAndTeamsResponse.Teams)
                {
                    if (team.Name.ToLower().Contains(SelectedItemText.ToLower()))
                    {
                        var item = new UserItem { Id = team.Id, Name = team.Name, IsTeam = true };
                        teamsToAdd.Add(item);
                    }
                }
                if (teamsToAdd.Count > 0)
                {
                    var category = new UserCategory { CategoryName = "TEAMS" };
                    UsersAndTeams.Add(category);

                    teamsToAdd.ForEach(ti => { UsersAndTeams.Add(ti); });
                }

                if (_userAndTeamsResponse.Users != null)
                foreach (var user in _userAndTeamsResponse.Users)
                {
                    if (user.Name.ToLower().Contains(SelectedItemText.ToLower()))
                    {
                        var item = new UserItem { Id = user.Id, Name = user.Name };
                        usersToAdd.Add(item);
                    }
                }

                if (usersToAdd.Count > 0)
                {
                    var category = new UserCategory { CategoryName = "USERS" };
                    UsersAndTeams.Add(category);

                    usersToAdd.ForEach(ti => { UsersAndTeams.Add(ti); });
                }
            }

            OnPropertyChanged(nameof(UsersAndTeams));
        }

        public ObservableCollection<IUserSearchItem> UsersAndTeams { get; set; }

        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }
            set
            {
                SetProperty(ref _isDropDownOpen, value);
            }
        }

        public IUserSearchItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Assigning the current instance or null changes nothing, so this setter cannot
                // clear the selection; `Reset` clears the field directly.
                if (!ReferenceEquals(_selectedItem, value))
                {
                    if (value != null)
                    {
                        SetProperty(ref _selectedItem, value);

                        if (_selectedItem != null)
                        {
                            // The exact type check means headers, and any type derived from
                            // `UserItem`, leave the text unchanged. Setting the text rebuilds the
                            // list, filtered by the chosen name.
                            if (_selectedItem.GetType() == typeof(UserItem))
                            {
                                SelectedItemText = ((UserItem)_selectedItem).Name;
                            }
                        }

                        // The drop-down is reopened after a choice, and the text and list notices
                        // are raised again even when the text did not change.
                        IsDropDownOpen = true;
                        OnPropertyChanged(nameof(SelectedItemText));
                        OnPropertyChanged(nameof(UsersAndTeams));
                    }
                }
            }
        }

        public string SelectedItemText
        {
            get
            {
                return _selectedItemText;
            }
            set
            {
                // Only an empty string triggers `Reset`; null does not. `Reset` sets the text to
                // null and clears the selection, then this call goes on to store the empty string
                // and rebuild the list a second time.
                if (System.String.Equals(value, string.Empty))
                {
                    Reset();
                }

                SetProperty(ref _selectedItemText, value);

                // Typing opens the drop-down only while nothing is selected and the text is
                // non-empty.
                if (_selectedItem == null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        IsDropDownOpen = true;
                    }
                }

                // Runs on every assignment, including one that leaves the text unchanged.
                RefreshUsersAndTeams();
            }
        }

        public int MessageStatusFilter
        {
            get { return _messageStatusFilter; }
            set
            {
                SetProperty(ref _messageStatusFilter, value);
            }
        }

        private void ExecuteReset(object obj)
        {
            Reset();
        }

        public void Reset()
        {
            // Going through the setter rebuilds the full list. Null skips the empty-string branch,
            // so `Reset` is not entered again.
            SelectedItemText = null;
            _selectedItem = null;
            OnPropertyChanged(nameof(UsersAndTeams));
        }

        private void AddUserSearchItem(IUserSearchItem ti)
        {
            UsersAndTeams.Add(ti);
        }

        /// <summary>
        /// Like `AddUserSearchItem`, this appends to the end of the list.
        /// </summary>
        private void InsertUserSearchItem(IUserSearchItem ti)
        {
            UsersAndTeams.Add(ti);
        }

        [Serializable]
        public class FilterItem
        {
            public ConversationFilter Key { get; set; }
            public List<SerializableKeyValuePair<string, object>> Values { get; set; }

            public FilterItem()
            {
            }
        }

        [Serializable]
        public struct SerializableKeyValuePair<K, V>
        {
            public K Key { get; set; }
            public V Value { get; set; }
        }
    }
}
