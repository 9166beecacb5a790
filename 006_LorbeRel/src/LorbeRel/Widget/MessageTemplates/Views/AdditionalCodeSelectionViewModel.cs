/*
 * Backs a search-as-you-type picker for coded terms. Setting SearchText opens the drop-down and
 * hands SearchAsync to Debounce with SearchDebounceMs. SearchAsync reads a response cache, keyed
 * by query text, that it shares with other instances through the injected cache object, and calls
 * the reference data service only on a miss. Results replace Items only while the typed text still
 * matches the answered query. Assigning SelectedItem raises CodeChanged with the chosen term.
 */
using System;
using System.Threading.Tasks;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessageTemplates
{
    public class AdditionalCodeSelectionViewModel : ViewModelBase, IAdditionalCodeSelectionViewModel
    {
        /// <summary>
        /// The delay in milliseconds passed to Debounce for each search; 1000 is one second.
        /// </summary>
        private const int SearchDebounceMs = 1000;

        private readonly IReferenceDataService _referenceDataService;
        private readonly AdditionalCodeSelectionCache _additionalCodeSelectionCache;

        private bool _isDropDownOpen;
        private bool _isSearchBeingRun;
        private string _searchText;
        private CodedTerm[] _items;
        private CodedTerm _selectedItem;

        public AdditionalCodeSelectionViewModel(IReferenceDataService referenceDataService,
                                                AdditionalCodeSelectionCache additionalCodeSelectionCache)
        {
            _referenceDataService = referenceDataService;
            _additionalCodeSelectionCache = additionalCodeSelectionCache;

            // Starts as an empty array, so bindings see no items rather than null before the first
            // search.
            Items = new CodedTerm[0];
        }

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set => SetProperty(ref _isDropDownOpen, value);
        }

        public bool IsSearchBeingRun
        {
            get => _isSearchBeingRun;
            set => SetProperty(ref _isSearchBeingRun, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                IsDropDownOpen = true;
                SetProperty(ref _searchText, value);

                // run the search
                new Action(async () => await SearchAsync()).Debounce(SearchDebounceMs).Invoke();
            }
        }

        public CodedTerm[] Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public CodedTerm SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Raised after every assignment, whatever SetProperty decides, including when the
                // value is null or unchanged.
                this.CodeChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<CodedTerm> CodeChanged;

        private async Task SearchAsync()
        {
            // run the query
            GetCodedTermsResponse response;

            // is it in the cache?
            if (_additionalCodeSelectionCache.ResponseCache.TryGetValue(SearchText, out response))
            {
                // A null entry is a placeholder for a query that is still pending, so the method
                // returns and leaves that call to fill Items.
                if (response != null)
                {
                    IsDropDownOpen = false;
                    IsSearchBeingRun = false;
                    Items = response.Results;
                }

                return;
            }
            else
            {
                // The placeholder is stored before the await, so a repeat search for the same text
                // hits the branch above instead of calling the service again.
                _additionalCodeSelectionCache.ResponseCache[SearchText] = null;
            }

            // Captured before the await because SearchText can change while the request is in
            // flight; the failure path needs the original key.
            var searchText = SearchText;
            try
            {
                response = await _referenceDataService.GetCodedTermsAsync(searchText);
                _additionalCodeSelectionCache.ResponseCache[response.SearchQuery] = response;

                // Stale answers are cached but not shown: if "ab" is sent and the user types "abc"
                // before it returns, "ab" is cached and Items is left unchanged.
                if (SearchText == response.SearchQuery)
                {
                    IsDropDownOpen = false;
                    Items = response.Results;
                    IsSearchBeingRun = false;
                }
            }
            catch (Exception)
            {
                // Dropping the placeholder lets a later search for the same text retry; the
                // exception is swallowed and Items stays as it was.
                _additionalCodeSelectionCache.ResponseCache.Remove(searchText);
            }
        }


    }
}
