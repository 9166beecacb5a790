/*
 * Backs a window where the user picks a self-book slot type, an appointment type and the
 * clinicians for that slot. InitializeAsync loads the slot types sorted by friendly name, and the
 * text typed into the slot search box filters them into Items. Choosing a slot starts
 * RefreshSlotTypeStaff, which loads that slot's staff as Clinician objects. A handler on each
 * Clinician rebuilds the comma-joined summary whenever one of them changes. IsValid, HasZeroSlots
 * and IsSensitiveSlot, together with UpdateValidityStatus, turn the current choices into the
 * attach button's state and tooltip. InitializeAsync has to finish before the slot search text is
 * set, because the filtering reads the loaded list.
 */
using Microsoft.Win32;
using TordeNia.Common;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Collections;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget.MessagingWindow
{
    public class SelfBookSlotStypeWindowModel : Common.ViewModels.ViewModelBase, ISelfBookSlotTypeWindowModel
    {
        /// <summary>
        /// Supplies both the slot type list and the staff for a chosen slot.
        /// </summary>
        private ISelfbookSlotTypeRepository _selfbookSlotTypeRepository;
        /// <summary>
        /// Slot search text; assigning an empty string also runs Reset.
        /// </summary>
        private string _selectedItemText;
        /// <summary>
        /// Comma-joined names of the selected clinicians; a non-empty value is what lets
        /// ShowSelectedClinicians become true.
        /// </summary>
        private string _selectedCliniciansText;

        private string _cliniciansSearchText;



        private bool _isDropDownOpen;
        private bool _isClinicianDropDownOpen;

        private readonly IBuddyLogger _logger;

        private SlotType _selectedItem;
        private string _friendlyAppointmentName;
        private bool _isClinicianEditingEnabled;

        public SelfBookSlotStypeWindowModel(ISelfbookSlotTypeRepository selfbookSlotTypeRepository, IBuddyLoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLoggerFor<SelfBookSlotStypeWindowModel>();
            _selfbookSlotTypeRepository = selfbookSlotTypeRepository;
            // These start as List instances because RefreshSlotTypeStaff casts _sourceClinicians
            // to List in order to clear and fill it.
            _items = new List<SlotType>();
            _clinicians = new List<IClinicianSearch>();
            _sourceClinicians = new List<IClinicianSearch>();

            ResetCommand = new RelayCommand(ExecuteReset);
            ShowHideAdditionalSettingsCommand = new RelayCommand(ExecuteShowHideAdditionalSettings);


            // Fixed three-entry list; each display text comes from resources and each value from
            // the self-book constants.
            _appointmentTypes = new List<SelfbookAppointmentType>() {
                new SelfbookAppointmentType
                {
                    DisplayText = Properties.Resources.PrimeCare,
                    Value = Constants.SelfbookConstant.APPOINTMENT_TYPE_PRIME_CARE
                },
                  new SelfbookAppointmentType
                {
                    DisplayText = Properties.Resources.Appointment,
                    Value = Constants.SelfbookConstant.APPOINTMENT_TYPE_APPOINTMENT
                },
                 new SelfbookAppointmentType
                {
                    DisplayText = Properties.Resources.Procedure,
                    Value = Constants.SelfbookConstant.APPOINTMENT_TYPE_PROCEDURE
                }
            };
            // Nothing is selected yet, so this sets the tooltip to the missing-name message.
            UpdateValidityStatus();
        }

        public ICommand ResetCommand { get; }

        public ICommand ShowHideAdditionalSettingsCommand { get; }

        /// <summary>
        /// Raised after every assignment through the Items or Clinicians setters, but not when
        /// Clinicians is only re-notified.
        /// </summary>
        public event EventHandler ItemsChanged;

        public ObservableCollection<IClinicianSearch> Clinicians
        {
            // Each read returns a new copy, so adding to the returned collection never changes
            // _clinicians.
            get { return new ObservableCollection<IClinicianSearch>(_clinicians); }
            private set
            {
                SetProperty(ref _clinicians, value, nameof(Clinicians));
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ObservableCollection<SlotType> Items
        {
            get { return new ObservableCollection<SlotType>(_items); }
            private set
            {
                SetProperty(ref _items, value);
                ItemsChanged?.Invoke(this, EventArgs.Empty);

            }
        }


        public ObservableCollection<SelfbookAppointmentType> AppointmentTypes
        {
            get { return new ObservableCollection<SelfbookAppointmentType>(_appointmentTypes); }
            private set
            {
                SetProperty(ref _appointmentTypes, value);
            }
        }
        /// <summary>
        /// True only when there is summary text and the clinician drop-down is closed, so the
        /// summary hides while the list is open.
        /// </summary>
        public bool ShowSelectedClinicians => (!string.IsNullOrEmpty(_selectedCliniciansText) && !IsClinicianDropDownOpen);

        public bool IsClinicianEditingEnabled { get => _isClinicianEditingEnabled; set => SetProperty(ref _isClinicianEditingEnabled, value); }

        public bool IsDropDownOpen { get { return _isDropDownOpen; } set { SetProperty(ref _isDropDownOpen, value, nameof(IsDropDownOpen)); } }

        public bool IsClinicianDropDownOpen
        {
            get { return _isClinicianDropDownOpen; }
            set
            {
                SetProperty(ref _isClinicianDropDownOpen, value, nameof(IsClinicianDropDownOpen));
                // ShowSelectedClinicians reads this flag, so bindings to it must be told it
                // changed.
                OnPropertyChanged(nameof(ShowSelectedClinicians));
            }
        }
        /// <summary>
        /// Example: a slot with 3 slots available, not sensitive, plus a chosen appointment type
        /// gives true; the same slot with 0 slots gives false.
        /// </summary>
        public bool IsValid => _selectedItem != null && _selectedItem.SlotsAvailable > 0 && _selectedAppointmentType != null && !IsSensitiveSlot;
        /// <summary>
        /// A slot with 0 slots and IsSensitive false gives false here, although IsValid is still
        /// false for it.
        /// </summary>
        public bool HasZeroSlots => _selectedItem != null && _selectedItem.SlotsAvailable == 0 && (_selectedItem.IsSensitive == null || _selectedItem.IsSensitive == true);
        /// <summary>
        /// False when nothing is selected or when IsSensitive is null.
        /// </summary>
        public bool IsSensitiveSlot => this.SelectedItem?.IsSensitive == true;

        private bool _isAdditionalSettingsVisible;
        public bool IsAdditionalSettingsVisible
        {
            get { return _isAdditionalSettingsVisible; }
            set { SetProperty(ref _isAdditionalSettingsVisible, value); }
        }

        private void ExecuteShowHideAdditionalSettings(object obj)
        {
            IsAdditionalSettingsVisible = !IsAdditionalSettingsVisible;
        }

        public SlotType SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the same instance again does nothing, so the staff are not loaded a
                // second time.
                if (_selectedItem != value)
                {
                    SetProperty(ref _selectedItem, value, nameof(SelectedItem));
                    if (_selectedItem != null)
                    {
                        // The friendly name is copied once; later edits to it stay until another
                        // slot is chosen or Reset runs.
                        FriendlyAppointmentName = _selectedItem.FriendlyName;
                        OnPropertyChanged(nameof(HasZeroSlots));
                        OnPropertyChanged(nameof(IsSensitiveSlot));
                        // The task is discarded; RefreshSlotTypeStaff reports its own failures in
                        // a dialog.
                        _ = RefreshSlotTypeStaff(value.Id.ToString());
                    }
                    // Runs for null too, so clearing the selection also closes the slot list.
                    IsDropDownOpen = false;
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }
        /// <summary>
        /// Reads the full source list, so clinicians hidden by the search filter still count;
        /// OfType skips entries that are not Clinician.
        /// </summary>
        public List<int> SelectedClinicians
        {

            get
            {
                return _sourceClinicians.OfType<Clinician>().ToList().Where(s => s.IsSelected).Select(s => s.Id).ToList();
            }

        }

        /// <summary>
        /// Slot types currently shown, possibly filtered.
        /// </summary>
        private IEnumerable<SlotType> _items;


        /// <summary>
        /// Clinicians currently shown; after a staff load this becomes an ObservableCollection,
        /// which FilterClinicians depends on.
        /// </summary>
        private IEnumerable<IClinicianSearch> _clinicians;



        /// <summary>
        /// Full sorted slot list that each filter starts from.
        /// </summary>
        private IEnumerable<SlotType> _sourceItems;

        /// <summary>
        /// Full staff list for the chosen slot; selection state lives on these objects.
        /// </summary>
        private IEnumerable<IClinicianSearch> _sourceClinicians;




        async Task RefreshSlotTypeStaff(string id)
        {
            // Clears the summary and disables editing before the call, so a failed load leaves
            // editing off.
            SelectedCliniciansText = string.Empty;
            IsClinicianEditingEnabled = false;
            try
            {
                var response = await _selfbookSlotTypeRepository.GetSlotStaffAsync(id);
                ((List<IClinicianSearch>)_sourceClinicians).Clear();

                if (response != null && response.Result != null && response.Result.Count > 0)
                {
                    foreach (var item in response.Result)
                    {
                        // The name is built as Title Forename Surname, and clinicians with any
                        // available slots start selected.
                        var clinician = new Clinician
                        {
                            Id = item.Id,
                            ClinicianName = $"{item.Title} {item.Forename} {item.Surname}",
                            AvailableSlots = item.AvailableSlots,
                            IsSelected = item.AnySlotsAvailable
                        };
                        // The handler is attached after the initializer, so the preset selections
                        // do not build the summary; only later changes do.
                        clinician.PropertyChanged += ClinicianItem_PropertyChanged;
                        ((List<IClinicianSearch>)_sourceClinicians).Add(clinician);
                    }
                    // Editing is enabled only when at least one staff member came back.
                    IsClinicianEditingEnabled = true;
                }
                else
                {
                    // A null or empty result shows an error and keeps the clinician list empty.
                    MessageDialogs.DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, Properties.Resources.FailedLoadStaffMessage, string.Empty, string.Empty, OwningWindow);
                    IsClinicianEditingEnabled = false;
                }
                // Rebuilt as an ObservableCollection so FilterClinicians can clear and refill it
                // in place; notifying directly skips ItemsChanged.
                _clinicians = new ObservableCollection<IClinicianSearch>(_sourceClinicians);
                OnPropertyChanged(nameof(Clinicians));
                OnPropertyChanged(nameof(ShowSelectedClinicians));
                OnPropertyChanged(nameof(IsClinicianEditingEnabled));
            }
            catch (Exception e)
            {
                // Any exception from the load or from building the list is shown to the user;
                // editing stays disabled as set at the start.
                MessageDialogs.DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, e.Message, string.Empty, string.Empty, OwningWindow);
            }
        }


        /// <summary>
        /// Any property change on any clinician rebuilds the summary from the full list, e.g.
        /// selected A and C gives "A, C".
        /// </summary>
        private void ClinicianItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectedCliniciansText = string.Join(", ", _sourceClinicians.OfType<Clinician>().Where(s => s.IsSelected).ToList().Select(s => s.ClinicianName));
            OnPropertyChanged(nameof(ShowSelectedClinicians));
        }

        private SelfbookAppointmentType _selectedAppointmentType;
        public SelfbookAppointmentType SelectedAppointmentType
        {
            get { return _selectedAppointmentType; }
            set
            {
                SetProperty(ref _selectedAppointmentType, value, nameof(SelectedAppointmentType));
                // Picking an appointment type can move the tooltip from the appointment-type
                // prompt to AddToView.
                UpdateValidityStatus();
                OnPropertyChanged(nameof(FriendlyAppointmentName));
            }
        }



        private IEnumerable<SelfbookAppointmentType> _appointmentTypes;


        /// <summary>
        /// The empty-string check runs before storing, so clearing the box resets the summary and
        /// friendly name, while null does not; the list is opened and then re-filtered.
        /// </summary>
        public string SelectedItemText { get { return _selectedItemText; } set { if (value == string.Empty) { Reset(); } SetProperty(ref _selectedItemText, value, nameof(SelectedItemText)); UpdateValidityStatus(); OnPropertyChanged(nameof(FriendlyAppointmentName)); if (!IsDropDownOpen) { IsDropDownOpen = true; } RefreshItems(); } }


        /// <summary>
        /// Same flow as the slot search, applied to clinicians; ResetClinicians has no body, so
        /// clearing the box only re-filters.
        /// </summary>
        public string CliniciansSearchText { get { return _cliniciansSearchText; } set { if (value == string.Empty) { ResetClinicians(); } SetProperty(ref _cliniciansSearchText, value, nameof(CliniciansSearchText)); UpdateValidityStatus(); OnPropertyChanged(nameof(FriendlyAppointmentName)); if (!IsClinicianDropDownOpen) { IsClinicianDropDownOpen = true; } FilterClinicians(); } }


        public string SelectedCliniciansText { get { return _selectedCliniciansText; } set { SetProperty(ref _selectedCliniciansText, value, nameof(SelectedCliniciansText)); OnPropertyChanged(nameof(SelectedCliniciansText)); } }

        public string FriendlyAppointmentName
        {
            get { return _friendlyAppointmentName; }
            // Notifies on every assignment, with no equality check.
            set { _friendlyAppointmentName = value; OnPropertyChanged(nameof(FriendlyAppointmentName)); }
        }

        private string _attachButtonTooltip;

        public string AttachButtonTooltip
        {
            get { return _attachButtonTooltip; }
            set { _attachButtonTooltip = value; OnPropertyChanged(nameof(AttachButtonTooltip)); }
        }


        /// <summary>
        /// Sets Items, which raises ItemsChanged, and re-publishes whatever clinicians are
        /// currently held.
        /// </summary>
        public async Task InitializeAsync()
        {
            var response = await _selfbookSlotTypeRepository.GetSelfbookSlotTypesAsync();
            _sourceItems = response.Result.OrderBy(t=> t.FriendlyName).ToArray();
            Items = new ObservableCollection<SlotType>(_sourceItems);
            Clinicians = new ObservableCollection<IClinicianSearch>(_clinicians);
        }



        /// <summary>
        /// Contains no await, so it runs to completion synchronously; e.g. "flu" matches "Flu
        /// Clinic" because both sides are lower-cased, and null text shows every slot.
        /// </summary>
        async void RefreshItems()
        {
            try
            {
                if (SelectedItemText != null)
                    Items = new ObservableCollection<SlotType>(_sourceItems.Where(s => s.FriendlyName.ToLowerInvariant().Contains(SelectedItemText.ToLowerInvariant())).ToList());
                else
                    Items = new ObservableCollection<SlotType>(_sourceItems);
            }
            catch (Exception e)
            {
                // A failure such as _sourceItems not being loaded yet is logged, and the shown
                // list stays as it was.
                OnPropertyChanged(nameof(HasZeroSlots));
                _logger.Error(e, "Error| Error filtering clinician slot names.");
            }
        }

        private void ExecuteReset(object obj)
        {
            Reset();
        }
        /// <summary>
        /// Leaves SelectedItem and the appointment type alone, so IsValid keeps reflecting them.
        /// </summary>
        public void Reset()
        {
            SelectedCliniciansText = string.Empty;
            FriendlyAppointmentName = string.Empty;
            OnPropertyChanged(nameof(IsValid));
        }

        public void ResetClinicians()
        {
        }

        /// <summary>
        /// Sets the first matching entry to the opposite of the passed clinician's flag; when the
        /// passed object is that same entry, this toggles it, and with no match nothing happens.
        /// </summary>
        public void ToggleClinincianSelection(Clinician clinician)
        {
            if (_sourceClinicians != null)
            {
                // Guards First(), which would throw on an empty sequence.
                if(_sourceClinicians.OfType<Clinician>()?.Where(s=>s.Id == clinician.Id)?.Count()>0)
                {
                    _sourceClinicians.OfType<Clinician>().Where(s => s.Id == clinician.Id).First().IsSelected = !clinician.IsSelected;
                }
            }
        }
        /// <summary>
        /// Clears and refills _clinicians in place; ClinicianCategory entries are always kept, and
        /// other entries are matched by case-insensitive substring. Before any staff load,
        /// _clinicians is a List, so the cast throws and the error is logged. Null text replaces
        /// the list with all staff and raises ItemsChanged.
        /// </summary>
        void FilterClinicians()
        {
            try
            {
                if (CliniciansSearchText != null)
                {
                    ((ObservableCollection<IClinicianSearch>)_clinicians).Clear();
                    foreach (var slot in _sourceClinicians)
                    {
                        if (slot.GetType() == typeof(ClinicianCategory))
                        {
                            ((ObservableCollection<IClinicianSearch>)_clinicians).Add(slot);
                            continue;
                        }
                        else if (((Clinician)slot).ClinicianName.ToLowerInvariant().Contains(CliniciansSearchText.ToLowerInvariant()))
                        {
                            ((ObservableCollection<IClinicianSearch>)_clinicians).Add(slot);
                            continue;
                        }
                    }
                    OnPropertyChanged(nameof(Clinicians));
                }
                else
                {
                    Clinicians = new ObservableCollection<IClinicianSearch>(_sourceClinicians);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error| Error filtering clinician slot names.");
            }
        }

        /// <summary>
        /// The checks run in priority order, so a slot with 0 slots and IsSensitive true shows the
        /// zero-slot message rather than the sensitive one. A slot with 0 slots and IsSensitive
        /// false passes both of those checks and falls through to the appointment-type prompt or
        /// AddToView.
        /// </summary>
        private void UpdateValidityStatus()
        {
            if (SelectedItem == null)
            {
                AttachButtonTooltip = Properties.Resources.SelfBookingNameIsMissingErrorMessage;
            }
            else if (HasZeroSlots)
            {
                AttachButtonTooltip = Properties.Resources.SelfBookingZeroSlotErrorMessage;
            }
            else if (IsSensitiveSlot)
            {
                AttachButtonTooltip = Properties.Resources.SelfBookingSensitiveSlotErrorMessage;
            }
            else if (SelectedAppointmentType == null)
            {
                AttachButtonTooltip = Properties.Resources.SelfBookingSelectAppointmentTypeMessage;
            }
            else
            {
                AttachButtonTooltip = Properties.Resources.AddToView;
            }
            OnPropertyChanged(nameof(AttachButtonTooltip));
        }

    }
}
