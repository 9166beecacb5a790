/*
 * View model for a person's name parts with a computed FullName. Each setter ignores an unchanged
 * value, and otherwise raises change notifications for itself and for FullName, so bindings to the
 * full name refresh even though it has no setter.
 */
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.ViewModels
{
    public class PersonViewModel : ViewModelBase, IPersonViewModel
    {
        public PersonViewModel()
        {
        }

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                // An equal value returns early, so no notifications are raised.
                if (_firstName == value)
                    return;

                _firstName = value;
                OnPropertyChanged("FirstName");
                OnPropertyChanged("FullName");
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                if (_lastName == value)
                    return;

                _lastName = value;
                OnPropertyChanged("LastName");
                OnPropertyChanged("FullName");
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// Rebuilt on every read. A null or whitespace title is left out: with FirstName "A" and
        /// LastName "B", a null Title gives "A B" and Title "Dr" gives "Dr A B".
        /// </summary>
        public string FullName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Title))
                {
                    return $"{FirstName} {LastName}";
                }

                return $"{Title} {FirstName} {LastName}";
            }
        }
    }
}
