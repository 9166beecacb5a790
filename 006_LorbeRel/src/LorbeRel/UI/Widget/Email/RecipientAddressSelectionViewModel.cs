/*
 * Backs an email recipient picker. It loads contacts once from the contact repository, narrows
 * them by the typed text, and reports the chosen recipient through the RecipientChanged event.
 * Typing goes through SelectedRecipientText, which refilters the list and opens the drop-down.
 * Picking an entry goes through SelectedItem, which sets SelectedRecipient and the tooltip labels
 * and then raises the event; free text goes through AddManualRecipient instead. _sourceItems holds
 * the full loaded list and _items the view bound to the control, and Reset clears selection and
 * text and raises TemplateReset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.DataAccess.Contacts;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Maintenance;

namespace TordeNia.Widget.Email
{
    public class RecipientAddressSelectionViewModel : ViewModelBase, IRecipientAddressSelectionViewModel
    {
        /// <summary>
        /// These labels are passed as the first argument of each RecipientViewModel raised by
        /// RecipientChanged, telling handlers how the recipient was chosen.
        /// </summary>
        private const string ManualRecipientType = "Manual";
        private const string IndividualRecipientType = "Individual";
        private const string OrganisationRecipientType = "Organisation";

        private readonly IContactRepository _contactRepository;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// This is the view bound to the control; it is either _sourceItems itself or a deferred
        /// filter over it.
        /// </summary>
        private IEnumerable<IRecipient> _items;
        /// <summary>
        /// This is the full contact list as loaded, and it is never filtered in place.
        /// </summary>
        private IEnumerable<IRecipient> _sourceItems;
        private IRecipient _selectedRecipient;
        private IRecipient _selectedItem;
        private string _selectedRecipientText;
        private bool _isDropDownOpen;
        private EventHandler<RecipientViewModel> selectedRecipientChanged;
        private EventHandler templateReset;
        private EventHandler itemsChanged;
        private string _tooltipTextName;
        private string _tooltipTextType;
        private string _tooltipTextEMail;

        public RecipientAddressSelectionViewModel(
            IContactRepository contactRepository,
            ISettingsManager settingsManager,
            IDispatchProvider dispatchProvider)
        {
            _contactRepository = contactRepository;
            _dispatchProvider = dispatchProvider;
            _settingsManager = settingsManager;
            // Items starts as an empty list so bindings and Items.Any() have something to work on
            // before the contact load completes.
            Items = new List<IRecipient>();

            ManageAddressBookCommand = new RelayCommand(ExecuteManageAddressBook);
            // The load is started but not awaited, so construction returns at once and Items is
            // replaced when the contacts arrive.
            var task = LoadContactsAsync();
        }

        /// <summary>
        /// Gets or sets the item source.
        /// </summary>
        /// <value>
        /// The item source.
        /// </value>
        public IEnumerable<IRecipient> Items
        {
            get => _items;
            private set
            {
                this.SetProperty(ref _items, value);
                // ItemsChanged is raised only through this setter; filtering in
                // UpdateRecipientList writes the field directly and raises only a property-change
                // notification.
                itemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string SelectedRecipientText
        {
            get => _selectedRecipientText;
            set
            {
                this.SetProperty(ref _selectedRecipientText, value);
                this.OnPropertyChanged("TooltipTextName");
                this.OnPropertyChanged(nameof(SelectedRecipientText));
                // Refilters using the text just stored, so the drop-down opened below reflects the
                // new value.
                _ = this.UpdateRecipientList(false);
                // Any() runs the filter, so the drop-down opens only for non-empty text with at
                // least one match; setting null or empty text always closes it.
                IsDropDownOpen = !string.IsNullOrEmpty(value) && Items.Any();
            }
        }

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set
            {
                this.SetProperty(ref _isDropDownOpen, value);
            }
        }

        public ICommand ManageAddressBookCommand { get; }

        public IRecipient SelectedRecipient
        {
            get => _selectedRecipient;
            set
            {
                this.SetProperty(ref _selectedRecipient, value);
            }
        }

        /// <summary>
        /// The method contains no await, so it runs to completion synchronously and callers can
        /// safely discard the task. The default argument is false, meaning a bare call filters
        /// rather than restores the full list.
        /// </summary>
        private async Task UpdateRecipientList(bool reset = false)
        {
            if (reset)
            {
                _items = _sourceItems;
            }
            else
            {
                // Where is deferred, so the filter is re-evaluated on every enumeration against
                // whatever SelectedRecipientText holds at that moment.
                _items = _sourceItems.Where(IsSelectedRecipientMatch);
            }

            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Builds fresh Individual and Organisation objects from the repository response, listing
        /// individuals first and organisations after them.
        /// </summary>
        private async Task LoadContactsAsync()
        {
            var response = await _contactRepository.ListContactsAsync();
            var items = new List<IRecipient>();
            // The null-conditional call skips a missing group, so a response with no individuals
            // still yields the organisations.
            response.Individual?.ForEach(
                i => items.Add(new Individual
                {
                    Id = i.Id,
                    FirstName = i.FirstName,
                    LastName = i.LastName,
                    EmailAddress = i.EmailAddress
                }));
            response.Organisation?.ForEach(
                i => items.Add(new Organisation
                {
                    Id = i.Id,
                    OrganisationName = i.OrganisationName,
                    EmailAddress = i.EmailAddress
                }));
            _sourceItems = items;
            // Assigning through the property raises both the Items notification and ItemsChanged.
            Items = _sourceItems;
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public IRecipient SelectedItem
        {
            get => _selectedItem;
            // The assignment runs SetSelectedItemAsync, which has no await and so finishes before
            // the setter returns.
            set => _ = SetSelectedItemAsync(value);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // SelectedRecipient is cleared first so that clearing SelectedItem next makes
            // ApplySelectedRecipientAsync report null instead of re-reporting the old recipient.
            SelectedRecipient = null;
            SelectedItem = null;
            // Null text makes the filter match every contact, because IndexOf with an empty string
            // returns 0, and it also closes the drop-down.
            SelectedRecipientText = null;
            templateReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [selected item changed].
        /// </summary>
        public event EventHandler<RecipientViewModel> RecipientChanged
        {
            add
            {
                // This is a lock-free add: it combines the handler into a snapshot and retries
                // whenever another thread replaced the field between the read and the exchange.
                var eventHandler = selectedRecipientChanged;
                EventHandler<RecipientViewModel> comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler<RecipientViewModel>)Delegate.Combine(comparand, value);

                    // CompareExchange returns the value it found, and a mismatch with the snapshot
                    // means the combined delegate was not stored and must be rebuilt.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref selectedRecipientChanged, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }

            remove
            {
                var eventHandler = selectedRecipientChanged;
                EventHandler<RecipientViewModel> comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler<RecipientViewModel>)Delegate.Remove(comparand, value);

                    eventHandler = System.Threading.Interlocked.CompareExchange(ref selectedRecipientChanged, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }
        }

        /// <summary>
        /// Occurs when [template reset].
        /// </summary>
        public event EventHandler TemplateReset
        {
            add
            {
                // Follows the same compare-and-swap retry pattern as RecipientChanged.
                var eventHandler = templateReset;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler)Delegate.Combine(comparand, value);

                    eventHandler = System.Threading.Interlocked.CompareExchange(ref templateReset, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }

            remove
            {
                var eventHandler = templateReset;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler)Delegate.Remove(comparand, value);

                    eventHandler = System.Threading.Interlocked.CompareExchange(ref templateReset, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }
        }

        /// <summary>
        /// Occurs when [items changed].
        /// </summary>
        public event EventHandler ItemsChanged
        {
            add
            {
                // Follows the same compare-and-swap retry pattern as RecipientChanged.
                var eventHandler = itemsChanged;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler)Delegate.Combine(comparand, value);

                    eventHandler = System.Threading.Interlocked.CompareExchange(ref itemsChanged, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }

            remove
            {
                var eventHandler = itemsChanged;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    var handler = (EventHandler)Delegate.Remove(comparand, value);

                    eventHandler = System.Threading.Interlocked.CompareExchange(ref itemsChanged, handler, comparand);
                } while (!ReferenceEquals(eventHandler, comparand));
            }
        }
        
        public string TooltipTextType
        {
            get => _tooltipTextName;
            set
            {
                this.SetProperty(ref _tooltipTextName, value);
            }
        }

        public string TooltipTextName
        {
            get => _tooltipTextType;
            set
            {
                this.SetProperty(ref _tooltipTextType, value);
            }
        }

        public string TooltipTextEmail
        {
            get => _tooltipTextEMail;
            set
            {
                this.SetProperty(ref _tooltipTextEMail, value);
            }
        }

        /// <summary>
        /// Non-empty text becomes an Individual whose first name and address are both the typed
        /// string. Empty or null text clears the selection and raises RecipientChanged with null.
        /// </summary>
        public void AddManualRecipient(string recipient)
        {
            if (!string.IsNullOrEmpty(recipient))
            {
                TooltipTextType = ManualRecipientType;
                TooltipTextName = string.Empty;
                TooltipTextEmail = recipient;
                var individual = new Individual();
                individual.FirstName = recipient;
                individual.EmailAddress = recipient;
                SelectedRecipient = individual;
                // Handlers receive the Manual label with the raw text as both name and address.
                selectedRecipientChanged?.Invoke(this, new RecipientViewModel(TooltipTextType, recipient, SelectedRecipient.EmailAddress));
                _ = this.UpdateRecipientList(false);
            }
            else
            {
                // The field is cleared directly and then announced, so SetSelectedItemAsync and
                // its event raising are bypassed.
                _selectedItem = null;
                OnPropertyChanged(nameof(SelectedItem));
                SelectedRecipient = null;
                selectedRecipientChanged?.Invoke(this, null);
            }

            this.OnPropertyChanged("TooltipTextName");
        }

        private void ExecuteManageAddressBook(object obj)
        {
            Process.Start($"{_settingsManager.ConnectWebHost}/Contacts");
        }

        /// <summary>
        /// When value is null, SelectedRecipient is kept, so ApplySelectedRecipientAsync re-raises
        /// RecipientChanged for the previous recipient if there is one.
        /// </summary>
        private async Task SetSelectedItemAsync(IRecipient value)
        {
            this.SetProperty(ref _selectedItem, value, nameof(SelectedItem));
            _ = this.UpdateRecipientList();
            if (value != null)
            {
                SelectedRecipient = value;
                IsDropDownOpen = false;
                // The check compares exact runtime types, so a subclass of Individual or
                // Organisation falls through to the Manual branch.
                if (value.GetType() == typeof(Individual))
                {
                    TooltipTextType = IndividualRecipientType;
                    TooltipTextName = value.DisplayName;
                    TooltipTextEmail = value.EmailAddress;
                }
                else if (value.GetType() == typeof(Organisation))
                {
                    TooltipTextType = OrganisationRecipientType;
                    TooltipTextName = value.DisplayName;
                    TooltipTextEmail = value.EmailAddress;
                }
                else
                {
                    TooltipTextType = ManualRecipientType;
                    TooltipTextName = string.Empty;
                    TooltipTextEmail = value.EmailAddress;
                }

                // The field is cleared without a notification at this point;
                // ApplySelectedRecipientAsync announces the cleared value later.
                _selectedItem = null;
            }

            _ = ApplySelectedRecipientAsync();
        }

        private async Task ApplySelectedRecipientAsync()
        {
            if (SelectedRecipient != null)
            {
                // Writing the field directly, rather than through the property setter, puts the
                // address in the text box without refiltering or reopening the drop-down.
                _selectedRecipientText = SelectedRecipient.EmailAddress;
                OnPropertyChanged(nameof(SelectedRecipientText));
            }

            // The null case reports the cleared selection and skips clearing SelectedItem.
            if (SelectedRecipient == null)
            {
                selectedRecipientChanged?.Invoke(this, null);
                return;
            }

            // The contact Id travels as PhonebookId, which lets handlers tell a stored contact
            // from typed text.
            selectedRecipientChanged?.Invoke(this, new RecipientViewModel(TooltipTextType, SelectedRecipient.DisplayName, SelectedRecipient.EmailAddress) { PhonebookId = SelectedRecipient.Id });
            _selectedItem = null;
            // This notification empties the control's selection so that choosing the same contact
            // again fires the setter again.
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged("TooltipTextName");
        }

        private bool IsSelectedRecipientMatch(IRecipient s)
        {
            // Null text is treated as empty, which every recipient matches.
            var text = this.SelectedRecipientText ?? string.Empty;
            // The match is a case-insensitive substring test on either field, so "ann" matches a
            // display name "Joanne" or an address "ANNA@x". A null field compares as false rather
            // than throwing.
            return s.DisplayName?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || s.EmailAddress?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
