/*
 * Drives a patient picker. Typing at least three characters into SelectedItemText runs a patient
 * search, fills Items and opens the drop-down. Choosing an entry sets SelectedItem, which fetches
 * the patient's full details, stores them in the shared buddy state and raises PatientSelected
 * with a PatientUpdate. The _isEditMode flag keeps the text change made by a selection from
 * starting another search. Failures set InvalidPatientSelected or HasError and are logged, and the
 * class also toggles an explanation panel and exposes a help URL from settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.DataAccess.talnoVikApi;
using TordeNia.DataAccess.Patient;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;


namespace TordeNia.Widget.PatientSelection
{
    public class PatientSelectionViewModel : ViewModelBase, IPatientSelectionViewModel
    {
        bool _isDropDownOpen;
        private PatientSearchResponseItem _selectedItem;
        private string _selectedItemText;
        /// <summary>
        /// Set when a search returns a non-OK status or throws; exposed read-only through HasError.
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// Set when the details lookup for a chosen patient fails; cleared when a new search of
        /// three or more characters begins.
        /// </summary>
        private bool _invalidPatientSelected;
        /// <summary>
        /// True only while the SelectedItem setter runs, so that its assignment to SelectedItemText
        /// skips the search.
        /// </summary>
        private bool _isEditMode;
        private bool _isExplanationVisible;
        private readonly IBuddyLogger _logger;
        private readonly IPatientRepository _patientRepository;
        private readonly ITordeNiaConnectRepository _tordeNiaConnectRepository;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IBuddyState _buddyState;

        public PatientSelectionViewModel(
            IBuddyState buddyState,
            IBuddyLoggerFactory loggerFactory,
            IPatientRepository patientRepository,
            ITordeNiaConnectRepository tordeNiaConnectRepository,
            ISettingsProvider settingsProvider)
        {
            _buddyState = buddyState;
            _logger = loggerFactory.GetLoggerFor<PatientSelectionViewModel>();
            _patientRepository = patientRepository;
            _tordeNiaConnectRepository = tordeNiaConnectRepository;
            _settingsProvider = settingsProvider;

            ShowHideExplanationCommand = new RelayCommand(ExecuteShowHideExplanation);
        }

        public event EventHandler ItemsChanged;
        public event EventHandler<PatientUpdate> PatientSelected;
        IEnumerable<PatientSearchResponseItem> _items;

        public PatientSearchResponseItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Re-selecting the same item does nothing, and null is ignored, so clearing the
                // selection keeps the current text and details.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        // Must be set before SelectedItemText is assigned below; otherwise writing
                        // the display name would search for that name and reopen the list.
                        _isEditMode = true;
                        SetProperty(ref _selectedItem, value);

                        // GetPatientInfo is async void, so it returns at its first await and the
                        // rest of this setter runs before the details arrive; PatientSelected
                        // fires later.
                        GetPatientInfo();

                        SelectedItemText = _selectedItem.DisplayName;
                        IsDropDownOpen = false;
                        OnPropertyChanged(nameof(IsDropDownOpen));
                        _isEditMode = false;
                    }
                }
            }
        }

        public string SelectedItemText
        {
            get => _selectedItemText;
            set
            {
                SetProperty(ref _selectedItemText, value);
                // Every user edit starts a search that is not awaited, so results from earlier
                // searches may still arrive after later typing.
                if (!_isEditMode) RefreshItemsAsync();
            }
        }

        public bool InvalidPatientSelected
        {
            get => _invalidPatientSelected;
            set => SetProperty(ref _invalidPatientSelected, value);
        }

        /// <summary>
        /// Confirms the patient with a status-only call, then loads the data with a second,
        /// synchronous call; only when both return OK is the event raised. Any exception, including
        /// a missing name or identifier, ends in the catch and marks the selection invalid.
        /// </summary>
        public async void GetPatientInfo()
        {
            try
            {
            if (_selectedItem != null)
            {
                var result = await _tordeNiaConnectRepository.GetPatientInfoV2Async(_buddyState.LoggedInToken, _selectedItem.ClientId);

                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var combinedResult = _tordeNiaConnectRepository.GetCombinedPatientInfo(_buddyState.LoggedInToken, _selectedItem.ClientId);
                    
                    if (combinedResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var patientUpdate = new PatientUpdate();

                        // Uses the first name entry and its first given name; an empty array
                        // throws and is handled by the catch.
                        patientUpdate.LastName = combinedResult.Patient.name[0].family;
                        patientUpdate.FirstName = combinedResult.Patient.name[0].given[0];
                        patientUpdate.FullName = combinedResult.Patient.name[0].text;
                        patientUpdate.DateOfBirth = combinedResult.Patient.birthDate;
                        patientUpdate.PatientId = combinedResult.Patient.id.ToString();
                        // First throws when no identifier has the requested system, so a patient
                        // lacking it is treated as invalid.
                        patientUpdate.NhsNumber = combinedResult.Patient.identifier.First(s => s.system == "https://fhir.nhs.uk/Id/nhs-number").value;
                        // The same identifier fills both ClinicalSystemPatientId and
                        // PatientNumber.
                        patientUpdate.ClinicalSystemPatientId = combinedResult.Patient.identifier.First(s => s.system == "https://fhir.hl7.org.uk/Id/emisproductpatientnumber").value;
                        patientUpdate.PatientNumber = combinedResult.Patient.identifier.First(s => s.system == "https://fhir.hl7.org.uk/Id/emisproductpatientnumber").value;
                        // Email is optional: with no email telecom entry it stays null instead of
                        // throwing.
                        patientUpdate.Email = combinedResult.Patient.telecom.Where(s => s.system == "email").FirstOrDefault()?.value;
                        // Case-insensitive, so "Male" or "MALE" give true; any other value,
                        // including null, gives false.
                        patientUpdate.IsSexMale = string.Equals(combinedResult.Patient.gender, "male", StringComparison.OrdinalIgnoreCase);

                        // Stored before the event is raised so handlers can read the full details
                        // from the shared state.
                        _buddyState.CurrentPatientDetails = combinedResult;

                        // Copied to a local so a handler unsubscribing concurrently cannot null
                        // the event between check and call.
                        var handler = PatientSelected;
                        handler?.Invoke(this, patientUpdate);
                    }
                    else
                    {
                        InvalidPatientSelected = true;
                    }
                }
                else
                {
                    InvalidPatientSelected = true;
                }
            }
            }
            catch (Exception e)
            {
                InvalidPatientSelected = true;
                _logger.Error(e, "Error retrieving patient info");
            }
        }

        /// <summary>
        /// Needs at least three characters: "Sm" only closes the drop-down, while "Smi" searches.
        /// </summary>
        async void RefreshItemsAsync()
        {
            if (_selectedItemText.Length >= 3)
            {
                // A new search clears the invalid flag left by an earlier failed selection.
                InvalidPatientSelected = false;

                try
                {
                    var peopleResponse = await _patientRepository.PatientSearchAsync(_selectedItemText);

                    if (peopleResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Assigning Items also raises ItemsChanged through its setter.
                        Items = peopleResponse.Results;
                        IsDropDownOpen = true;
                    }
                    else
                    {
                        // HasError has no setter, so its change notice is raised by hand after
                        // writing the field.
                        _hasError = true;
                        OnPropertyChanged(nameof(HasError));
                        _logger.Error($"Error received from search: {peopleResponse.StatusCode}");
                    }
                }
                catch (Exception e)
                {
                    _hasError = true;
                    OnPropertyChanged(nameof(HasError));
                    _logger.Error(e, "Error retrieving patient search result");
                }
            }
            else
            {
                IsDropDownOpen = false;
            }
        }

        public IEnumerable<PatientSearchResponseItem> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                SetProperty(ref _items, value);
                // Raised on every assignment, in addition to the property-change notice.
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasError => _hasError;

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

        public ICommand ShowHideExplanationCommand { get; }

        /// <summary>
        /// Flips the panel on each command execution; the parameter is ignored.
        /// </summary>
        private void ExecuteShowHideExplanation(object obj)
        {
            IsExplanationVisible = !IsExplanationVisible;
        }

        public bool IsExplanationVisible
        {
            get => _isExplanationVisible;
            set => SetProperty(ref _isExplanationVisible, value);
        }
        /// <summary>
        /// Read from the settings provider on each access, not cached.
        /// </summary>
        public string HelpUrl => _settingsProvider.BuddyHelpUrl;
    }
}
