/*
 * Coordinates a template list view model and a template details view model to manage message
 * templates. It loads templates and categories from the repository, builds the flat list of
 * category headers and template rows, and passes a selected template's full data to the details
 * view. Filter changes, new templates and clear-down first go through a confirmation step that
 * guards unsaved creation or edits. Collapsed category ids are stored in settings as a
 * comma-separated string and reapplied on every rebuild, and the loading state feeds whether the
 * new-template command is enabled.
 */
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.MessageDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.Widget.messages;

namespace TordeNia.Widget.MessageTemplates
{
    public class MessageTemplatesViewModel : ViewModelBase, IMessageTemplatesViewModel, IViewModel, INotifyPropertyChanged
    {
        private readonly ITemplateRepository _templateRepository;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly IBuddyLogger _logger;
        /// <summary>
        /// Category used as the single group when the filter is PQ; the static constructor sets
        /// only its localized name and never assigns its id.
        /// </summary>
        private static readonly TemplateCategory PqTemplateCategory;

        static MessageTemplatesViewModel()
        {
            TemplateCategory pqTemplateCategory = new TemplateCategory();
            pqTemplateCategory.name = Strings.RiskTemplates;
            PqTemplateCategory = pqTemplateCategory;
        }

        private List<MessageCategoryViewModel> _categories;
        private List<MessageCategoryViewModel> _categoriesWithTemplate;
        private TemplateFilter _templateFilter;
        private bool _isDisabled;
        /// <summary>
        /// Ids of categories whose template rows are hidden; rebuilt from settings at the start of
        /// every load, before the first await, so the constructor's load sets it before returning.
        /// </summary>
        private List<int> _collapsedCategories;
        private bool _hasTeamTemplateAccess;
        private bool _isLoading;
        private bool _isPqTemplatePreview;

        public MessageTemplatesViewModel(ITemplateRepository templateRepository,
            IUserConfirmationProvider userConfirmationProvider,
            IDispatchProvider dispatchProvider,
            ISettingsManager settingsManager,
            IBuddyLoggerFactory buddyLoggerFactory,
            ITemplateListViewModel templateListViewModel,
            ITemplateDetailsViewModel templateDetailsViewModel)
        {
            _templateRepository = templateRepository;
            _userConfirmationProvider = userConfirmationProvider;
            _dispatchProvider = dispatchProvider;
            _settingsManager = settingsManager;
            _logger = buddyLoggerFactory.GetLoggerFor<MessageTemplatesViewModel>();

            TemplateListViewModel = templateListViewModel;
            // The list view model drives selection, collapse state and PQ preview visibility
            // through these events; this class reacts without the list knowing about the details
            // view.
            TemplateListViewModel.MessageTemplateSelectionChanged += TemplateListViewModel_MessageTemplateSelectionChangedAsync;
            TemplateListViewModel.TemplateCategoryExpandedChanged += TemplateListViewModel_TemplateCategoryExpandedChanged;
            TemplateListViewModel.ShowPQPreview += TemplateListViewModel_ShowPQPreview;
            TemplateListViewModel.HidePQPreview += TemplateListViewModel_HidePQPreview;

            TemplateDetailsViewModel = templateDetailsViewModel;
            TemplateDetailsViewModel.DeselectTemplate += TemplateDetailsViewModel_DeselectTemplate;
            TemplateDetailsViewModel.IsEditedChanged += TemplateDetailsViewModel_IsEditedChanged;
            TemplateDetailsViewModel.LoadStateChange += TemplateDetailsViewModel_LoadStateChange;

            // Can-execute depends on IsLoading, the filter, create mode and access, so each of
            // those changes is followed by RaiseCanExecuteChanged.
            NewTemplateCommand = new RelayCommand(ExecuteNewTemplate, CanCreateNewTemplate);
            ShowHideTemplateCommand = new RelayCommand(category => (category as MessageCategoryViewModel)?.ShowHideTemplate());

            // every user of the toolbar manages the practice's templates
            HasTeamTemplateAccess = TemplateListViewModel.HasTeamTemplateAccess = TemplateDetailsViewModel.HasTeamTemplateAccess = true;

            // LoadTemplatesAsync is async void, so the constructor returns at its first await and
            // any exception it throws is raised on the synchronization context rather than here.
            LoadTemplatesAsync();
        }

        public bool IsPqTemplatePreview
        {
            get => _isPqTemplatePreview;
            set => SetProperty(ref _isPqTemplatePreview, value);
        }

        private void TemplateDetailsViewModel_LoadStateChange(object sender, bool e)
        {
            // The argument is inverted: true from the details view sets IsLoading to false, and
            // false sets it to true.
            IsLoading = !e;
        }

        private void TemplateListViewModel_HidePQPreview(object sender, EventArgs e)
        {
            IsPqTemplatePreview = false;
        }

        private void TemplateListViewModel_ShowPQPreview(object sender, EventArgs e)
        {
            IsPqTemplatePreview = true;
        }

        private void TemplateListViewModel_TemplateCategoryExpandedChanged(object sender, MessageCategoryViewModel category)
        {
            if (!category.IsTemplateListVisible)
            {
                _collapsedCategories.Remove(category.TemplateCategory.id);
            }
            else
            {
                _collapsedCategories.Add(category.TemplateCategory.id);
            }

            // Ids are joined with commas, e.g. collapsed ids 3 and 7 give "3,7"; an empty list is
            // stored as an empty string, which LoadTemplatesAsync reads back as no collapsed
            // categories.
            _settingsManager.CollapsedCategories = _collapsedCategories.Count > 0 ? string.Join(",", _collapsedCategories) : string.Empty;
        }

        public TemplateFilter TemplateFilter
        {
            get { return _templateFilter; }
            // The setter starts SetTemplateFilterAsync without awaiting it, so callers see the new
            // value at once and it may be reverted after the user answers.
            set { Task task = SetTemplateFilterAsync(value); }
        }

        /// <summary>
        /// Applies the new filter first and raises the change so bindings update, then asks for
        /// confirmation; on refusal the previous value is restored through the dispatch provider,
        /// and on acceptance templates reload for the new filter.
        /// </summary>
        private async Task SetTemplateFilterAsync(TemplateFilter value)
        {
            var oldValue = _templateFilter;
            _templateFilter = value;
            OnPropertyChanged(nameof(TemplateFilter));
            if (!await ConfirmSelectionChangeAsync())
            {
                _dispatchProvider.Invoke(() =>
                {
                    _templateFilter = oldValue;
                    OnPropertyChanged(nameof(TemplateFilter));
                });
                return;
            }

            LoadTemplatesAsync();
            // The new-template command is disabled for the PQ and All filters, so it must be
            // re-evaluated after the filter changes.
            NewTemplateCommand.RaiseCanExecuteChanged();
        }

        public ITemplateListViewModel TemplateListViewModel { get; }
        public ITemplateDetailsViewModel TemplateDetailsViewModel { get; }
        public ICommand ShowHideTemplateCommand { get; }
        public RelayCommand NewTemplateCommand { get; }

        /// <summary>
        /// Uses the same confirmation as a filter change: true when nothing is pending or the user
        /// agrees to discard it.
        /// </summary>
        public async Task<bool> ClearDownPendingDataAsync()
        {
            return await ConfirmSelectionChangeAsync();
        }

        public bool HasTeamTemplateAccess
        {
            get => _hasTeamTemplateAccess;
            set
            {
                _hasTeamTemplateAccess = value;
                OnPropertyChanged(nameof(HasTeamTemplateAccess));
            }
        }

        public bool IsDisabled
        {
            get => _isDisabled;
            set
            {
                _isDisabled = value;
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            set
            {
                // Keeps both child view models' OwningWindow equal to this one whenever it is
                // assigned.
                base.OwningWindow = value;
                TemplateListViewModel.OwningWindow = value;
                TemplateDetailsViewModel.OwningWindow = value;
            }
        }

        private void TemplateDetailsViewModel_DeselectTemplate(object sender, EventArgs e)
        {
            // Rebuilds the list after the details view deselects; the PQ flag is reset unless a
            // new template is being created, as at the start of each load.
            LoadTemplatesAsync();
            if (!TemplateDetailsViewModel.IsCreateNewTemplate)
            {
                TemplateDetailsViewModel.IsPQTemplate = false;
            }
            NewTemplateCommand.RaiseCanExecuteChanged();
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                // Loading disables the new-template command, so each change of this flag
                // re-evaluates it.
                NewTemplateCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Loads all templates into the details view, then builds two category lists: _categories
        /// for display, holding only templates matching the filter, and _categoriesWithTemplate,
        /// holding every template of a category, passed to the details view for category choice.
        /// </summary>
        private async void LoadTemplatesAsync()
        {
            try
            {
                IsLoading = true;

                // For example "3,7" becomes [3, 7] and an empty string an empty list; a
                // non-numeric element makes int.Parse throw, which the catch below wraps.
                _collapsedCategories = _settingsManager.CollapsedCategories != string.Empty ? _settingsManager.CollapsedCategories.Split(',').Select(s => int.Parse(s)).ToList() : new List<int>();
                if (!TemplateDetailsViewModel.IsCreateNewTemplate)
                {
                    TemplateDetailsViewModel.IsPQTemplate = false;
                }

                List<Template> templates = (await _templateRepository.GetTemplatesAsync(true)).Templates;
                TemplateDetailsViewModel.InitialiseTemplates(templates);
                _categories = new List<MessageCategoryViewModel>();
                _categoriesWithTemplate = new List<MessageCategoryViewModel>();
                if (TemplateFilter == TemplateFilter.PQ)
                {
                    // Under the PQ filter the list has only the one PQ category, holding the PQ
                    // templates sorted by name, and _categoriesWithTemplate stays empty.
                    var pqTemplates = (await _templateRepository.GetPqTemplatesAsync(true)).OrderBy(t => t.name);
                    _categories.Add(new MessageCategoryViewModel(PqTemplateCategory, pqTemplates.Select(t => new MessageTemplateViewModel(t)).ToList()));
                }
                else
                {
                    // GetTemplatesCategories is synchronous, so it runs on the thread pool via
                    // Task.Run and is awaited to keep the UI thread free.
                    Task<GetTemplateCategoriesResponse> getTemplateCategoriesTask = Task.Run(() => _templateRepository.GetTemplatesCategories(true));
                    IOrderedEnumerable<TemplateCategory> orderedCategories = (await getTemplateCategoriesTask).TemplateCategories.OrderBy(t => t.name);
                    // Templates whose type string equals the filter's enum name, ignoring case;
                    // the query is deferred and re-evaluated for each category in the loop below.
                    IOrderedEnumerable<Template> orderedTemplates = templates.Where(x => x.type.Equals(TemplateFilter.ToString(), StringComparison.InvariantCultureIgnoreCase)).OrderBy(t => t.name);

                    foreach (var category in orderedCategories)
                    {
                        var categoryId = category.id;
                        _categories.Add(new MessageCategoryViewModel(category, orderedTemplates.Where(t => t.categoryId == categoryId).Select(t => new MessageTemplateViewModel(t)).ToList()));

                        // Not filtered by type, so this list can include templates the displayed
                        // list omits; categories with no templates at all are left out of
                        // _categoriesWithTemplate.
                        List<MessageTemplateViewModel> templateList = templates.Where(t => t.categoryId == categoryId).Select(t => new MessageTemplateViewModel(t)).ToList();
                        if (templateList.Count > 0)
                        {
                            _categoriesWithTemplate.Add(new MessageCategoryViewModel(category, templateList));
                        }
                    }

                    //Maintain ordering here
                    _categoriesWithTemplate = _categoriesWithTemplate.OrderBy(t => t.Name).ToList();
                }

                RefreshItems();
            }
            catch (BuddyNonCriticalException)
            {
                // Non-critical exceptions propagate unchanged so their own handling applies.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with a localized message, keeping the original as
                // the inner exception.
                throw new Exception(Strings.CannotLoadTemplates, ex);
            }
            finally
            {
                // Clears the loading flag on success and failure alike, which also re-enables the
                // new-template command when its other conditions allow.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Produces the flat list the list view shows: each category header followed by its
        /// templates, with empty categories omitted. E.g. A with two templates, B with none and
        /// collapsed C with one gives [A, a1, a2, C, c1], with c1 hidden.
        /// </summary>
        private void RefreshItems()
        {
            List<IMessageTemplateListItemViewModel> itemsToDisplay = new List<IMessageTemplateListItemViewModel>();
            foreach (MessageCategoryViewModel category in _categories)
            {
                List<MessageTemplateViewModel> templates = category.TemplateViewModels.ToList();
                category.IsTemplateListVisible = _collapsedCategories.Contains(category.TemplateCategory.id) ? false : true;
                templates.ForEach(s => s.IsTemplateVisible = category.IsTemplateListVisible == true);
                if (templates.Count > 0)
                {
                    itemsToDisplay.Add(category);
                    itemsToDisplay.AddRange(templates);
                }
            }

            // Replaces the list's items wholesale rather than updating them in place.
            TemplateListViewModel.Items = itemsToDisplay;
        }

        private async void TemplateListViewModel_MessageTemplateSelectionChangedAsync(object sender, MessageTemplateViewModel templateViewModel)
        {
            IsLoading = true;
            try
            {
                // A cleared selection only resets the loading flag; the details view keeps what it
                // showed.
                if (templateViewModel == null)
                {
                    IsLoading = false;
                    return;
                }

                IMessageTemplate messageTemplate;
                if (templateViewModel.Template is PqTemplate)
                {
                    // PQ templates are found by id within the full PQ list; First throws when none
                    // matches, which the catch below turns into the same warning as a missing
                    // template.
                    messageTemplate = (await _templateRepository.GetPqTemplatesAsync(true))
                        .First(t => t.id == templateViewModel.Template.id);
                }
                else
                {
                    messageTemplate = (await _templateRepository.GetTemplateAsync(templateViewModel.Template.id)).Template;
                }
                // Holds the categoryId for a regular Template and 0 otherwise, e.g. for a PQ
                // template.
                int templateId = templateViewModel.Template is Template ? ((Template)templateViewModel.Template).categoryId : 0;


                if (messageTemplate != null)
                {
                    // Passes _categoriesWithTemplate and the current filter so the details view
                    // can offer categories for the loaded template.
                    await TemplateDetailsViewModel.RefreshTemplateDetails(messageTemplate, _categoriesWithTemplate, templateId, TemplateFilter);

                    NewTemplateCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    _logger.Info(Strings.TemplateManagement, Strings.CouldNotFindSelectedTemplate);
                    DialogHandler.DisplayInformationMessage(Strings.UnableToRetrieveTheSelectedTemplate, OwningWindow, DisplayMessageType.Warning);
                }
            }
            catch (Exception)
            {
                // Any failure while fetching or showing the template is logged and shown as a
                // warning instead of propagating from this async void handler.
                _logger.Info(Strings.TemplateManagement, Strings.CouldNotFindSelectedTemplate);
                DialogHandler.DisplayInformationMessage(Strings.UnableToRetrieveTheSelectedTemplate, OwningWindow, DisplayMessageType.Warning);
            }
            IsLoading = false;
        }

        private async Task<bool> ConfirmSelectionChangeAsync()
        {
            // Create mode is checked first and uses the details view's own cancel confirmation;
            // only an existing edited template gets the Yes/No prompt, and with nothing pending
            // the answer is true without asking.
            if (TemplateDetailsViewModel.IsCreateNewTemplate)
            {
                return await TemplateDetailsViewModel.ConfirmCancelTemplateCreationAsync();
            }

            if (TemplateDetailsViewModel.IsEdited)
            {
                return await _userConfirmationProvider.ConfirmAsync(this, Strings.TemplateIsNotSavedProceed, Strings.Yes, Strings.No);
            }

            return true;
        }

        private void TemplateDetailsViewModel_IsEditedChanged(object sender, EventArgs e)
        {
            // Mirrors the details view's edited flag onto the selected list item; nothing happens
            // when no template is selected.
            if (TemplateListViewModel.SelectedTemplate != null)
            {
                TemplateListViewModel.SelectedTemplate.IsEdited = TemplateDetailsViewModel.IsEdited;
            }
        }

        private async void ExecuteNewTemplate(object obj)
        {
            // The details view enters create mode only after any pending work is confirmed as
            // discardable.
            if (await ConfirmSelectionChangeAsync())
            {
                TemplateDetailsViewModel.CreateTemplate(_categoriesWithTemplate, TemplateFilter);
            }
        }

        private bool CanCreateNewTemplate(object arg)
        {
            // Disabled while creating, while loading, under the PQ or All filters, or without team
            // access; e.g. the All filter returns false whatever the other conditions.
            if (TemplateDetailsViewModel.IsCreateNewTemplate || IsLoading || TemplateFilter == TemplateFilter.PQ || TemplateFilter == TemplateFilter.All || !_hasTeamTemplateAccess)
            {
                return false;
            }
            return true;
        }
    }
}
