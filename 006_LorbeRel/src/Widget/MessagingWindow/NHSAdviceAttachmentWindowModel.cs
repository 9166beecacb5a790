/*
 * Backs a type-ahead search for conditions. Typing into SelectedItemText starts a repository
 * search whose results fill Items and open the drop-down. Picking an entry through SelectedItem
 * writes its name back without searching again, and the isEditMode flag keeps these two paths
 * apart. A one-slot semaphore makes searches run one after another. Failed or non-OK searches set
 * HasError and write a log entry, and PreviewCommand opens the chosen condition's formatted URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.DataAccess.NHS;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;

namespace TordeNia.Widget.MessagingWindow
{
    public class NHSAdviceAttachmentWindowModel : ViewModelBase, INHSAdviceAttachmentWindowModel
    {
        #region private fields

        /// <summary>
        /// It starts with a count of one, so RefreshItems calls queue up and each one waits for the
        /// previous search to release the slot.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _searchSemaphore = new System.Threading.SemaphoreSlim(1);
        private INHSConditionsRepository _nhsConditionsRepository;
        private string? _selectedItemText;
        private bool _isDropDownOpen;
        private bool _hasError;
        private readonly IBuddyLogger _logger;
        private readonly IEndPoints _endPoints;

        #endregion

        #region constructor

        public NHSAdviceAttachmentWindowModel(INHSConditionsRepository nhsConditionsRepository, IBuddyLoggerFactory loggerFactory, IEndPoints endPoints)
        {
            _logger = loggerFactory.GetLoggerFor<NHSAdviceAttachmentWindowModel>();
            _endPoints = endPoints;
            _nhsConditionsRepository = nhsConditionsRepository;
            PreviewCommand = new RelayCommand(ExecutePreview);
        }

        #endregion

        #region public props

        public ICommand PreviewCommand { get; }

        public event EventHandler? ItemsChanged;

        public IEnumerable<Condition>? Items
        {
            get => _items;
            private set
            {
                SetProperty(ref _items, value);
                // Raised after SetProperty on every assignment, so listeners read the list again
                // even when the same list is set.
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ExecutePreview(object obj)
        {
            // Passes the URL that FormattedUrl builds from the selected condition and the
            // endpoints to Process.Start.
            Process.Start(this.SelectedItem.FormattedUrl(_endPoints));
        }

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set => SetProperty(ref _isDropDownOpen, value);
        }
        public bool HasError => _hasError;

        private bool isEditMode = false;

        public Condition? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // A null value or the same item is ignored, so clearing the selection leaves the
                // previous item and text in place.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        // programmatically setting the selected item, don't trigger a search
                        isEditMode = true;

                        SetProperty(ref _selectedItem, value);
                        // Because isEditMode is set, this text change updates the box without
                        // calling RefreshItems.
                        this.SelectedItemText = _selectedItem.Name;
                        this.IsDropDownOpen = false;
                        OnPropertyChanged(nameof(PreviewCommand));
                        OnPropertyChanged(nameof(IsDropDownOpen));

                        // re-enable the search trigger
                        this.isEditMode = false;
                    }
                }
            }
        }

        public string? SelectedItemText
        {
            get => _selectedItemText;
            set
            {
                SetProperty(ref _selectedItemText, value);
                if (!isEditMode)
                {
                    RefreshItems();
                }
            }
        }

        private async void RefreshItems()
        {
            await _searchSemaphore.WaitAsync();
            try
            {
                // Only text of four or more characters is searched: "asth" queries the repository,
                // while "ast" just closes the drop-down. Null text throws here and ends in the
                // catch block.
                if (_selectedItemText.Length > 3)
                {
                    // The repository call runs on a thread-pool thread, and the result is applied
                    // after the await.
                    SearchResponse? response = await Task.Run(() => _nhsConditionsRepository.SearchConditions(_selectedItemText));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        this.Items = response.Conditions;
                        this.IsDropDownOpen = true;
                    }
                    else
                    {
                        // HasError is read-only, so the field is written here and its change is
                        // raised by hand.
                        _hasError = true;
                        OnPropertyChanged(nameof(HasError));
                        _logger.Warn($"Unexpected response received from repository when searching for conditions: {response.StatusCode}");
                    }
                }
                else
                {
                    this.IsDropDownOpen = false;
                }
            }
            catch (Exception ex)
            {
                _hasError = true;
                OnPropertyChanged(nameof(HasError));
                _logger.Error(ex, "Error while processing results from NHS repository");
            }
            // Reached after both the try body and the catch, so the slot is freed for the next
            // queued search.
            _searchSemaphore.Release();
        }

        private Condition? _selectedItem;
        private IEnumerable<Condition>? _items;

        #endregion

    }
}
