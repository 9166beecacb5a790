/*
 * Lets the user pick a message template from a drop-down list grouped by category. InitializeAsync
 * reads the saved collapsed-category ids and recently-used ids from settings. It then loads
 * templates, categories and questionnaire templates from the repository and builds category view
 * models. FilterTemplates flattens category headers and the templates that match the typed text
 * into Items. Choosing a category header toggles and saves its collapse state, while choosing a
 * template sets SelectedTemplate, which resolves the template and raises TemplateChanged.
 * Filtering does nothing until InitializeAsync has loaded the categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using HtmlAgilityPack;

using TordeNia.Common;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.MessageTemplates;

using Unity;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Template Selection VM
    /// </summary>
    public partial class TemplateSelectionViewModel : ViewModelBase, ITemplateSelectionViewModel
    {        
        /// <summary>
        /// Event is published from the main message window to request hide pq preview window
        /// </summary>
        public event EventHandler HidePQPreview;

        /// <summary>
        /// Event is published from template selection window to request pq preview 
        /// </summary>
        public event EventHandler ShowPQPreview;

        /// <summary>
        /// Carries null when the selection is cleared, the questionnaire template itself when one
        /// is chosen, or otherwise the full template fetched from the repository by id.
        /// </summary>
        public event EventHandler<IMessageTemplate> TemplateChanged;

        /// <summary>
        /// Event is published to the main message window to indicate that the template selection has been reset
        /// </summary>
        public event EventHandler TemplateReset;

        /// <summary>
        /// Event is published to notify  that the set of items available for display (and selection)
        /// has changed
        /// </summary>
        public event EventHandler ItemsChanged;

        #region Private data

        /// <summary>
        /// Called once for each preview, so every preview gets a new viewer window.
        /// </summary>
        private Func<PatientQuestionnaireViewerWindow> _patientQuestionnaireViewerWindowFactory;

        private readonly ITemplateRepository _templateRepository;

        private readonly IEventAggregator _eventAggregator;

        private readonly IDispatchProvider _dispatchProvider;

        private readonly ISettingsManager _settingsManager;

        private IEnumerable<CategoryViewModel> _categories;

        private IEnumerable<ITemplateListItemViewModel> _items;

        private IEnumerable<TemplateViewModel> _pqTemplates;

        private TemplateViewModel _selectedTemplate;

        private ITemplateListItemViewModel _selectedItem;

        string _selectedTemplateText;

        bool _isDropDownOpen;

        TemplateCategoryFilter _categoryFilter;
        /// <summary>
        /// Ids of categories whose template lists are hidden. They are read from settings and saved
        /// back as comma-separated text whenever a header is toggled.
        /// </summary>
        private List<int> _collapsedCategories;
        /// <summary>
        /// Ids from settings, in stored order. Each one is looked up among both regular and
        /// questionnaire templates.
        /// </summary>
        private List<int> _recentlyUsedTemplatesIds;
        private List<TemplateViewModel> _recentlyUsedTemplates;

        /// <summary>
        /// Ids for the two categories built in FilterTemplates rather than loaded. They share
        /// _collapsedCategories with loaded category ids, so their collapse state is saved the same
        /// way.
        /// </summary>
        const int _questionnairesID = 999999;
        const int _recentlyUsedId = 888888;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateSelectionViewModel"/> class.
        /// </summary>
        /// <param name="templateRepository">The template repository.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="dispatchProvider">The dispatch provider</param>
        /// <param name="settingsManager">The settings manager</param>
        public TemplateSelectionViewModel(
            ITemplateRepository templateRepository,
            IEventAggregator eventAggregator,
            IDispatchProvider dispatchProvider,
            ISettingsManager settingsManager,
            Func<PatientQuestionnaireViewerWindow> patientQuestionnaireViewerWindowFactory)
        {
            _patientQuestionnaireViewerWindowFactory = patientQuestionnaireViewerWindowFactory;

            _templateRepository = templateRepository;
            _eventAggregator = eventAggregator;
            _dispatchProvider = dispatchProvider;
            _settingsManager = settingsManager;

            ManageTemplatesCommand = new RelayCommand(this.ExecuteManageTemplates);
            PreviewQuestionnaireCommand = new RelayCommand(this.ExecutePreviewPatientQuestionnaire);
            ResetCommand = new RelayCommand(this.ExecuteReset);
        }

        /// <summary>
        /// Gets the list of available templates.
        /// </summary>
        /// <value>
        /// The templates.
        /// </value>
        public IEnumerable<TemplateViewModel> Templates =>
            _pqTemplates;

        /// <summary>
        /// Gets the list of items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public IEnumerable<ITemplateListItemViewModel> Items
        {
            get => _items;
            private set
            {
                // ItemsChanged is raised on every assignment, including when SetProperty finds the
                // value unchanged.
                SetProperty(ref _items, value);
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the name of the selected template.
        /// </summary>
        /// <value>
        /// The name of the selected template.
        /// </value>
        public string SelectedTemplateText
        {
            get => _selectedTemplateText;
            // Each change re-runs FilterTemplates, so typing narrows the list as it goes.
            set{                
                SetProperty(ref _selectedTemplateText, value);
                OnPropertyChanged("InnerText");
                FilterTemplates();
            }            
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is subject area drop down open.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is subject area drop down open; otherwise, <c>false</c>.
        /// </value>
        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set => SetProperty(ref _isDropDownOpen, value);
        }

        public ICommand PreviewQuestionnaireCommand { get; }
        public ICommand ManageTemplatesCommand { get; }

        public ICommand ResetCommand { get; }

        public async Task InitializeAsync()
        {
            try
            {
                // An empty setting gives no ids; otherwise text such as "3,17" becomes [3, 17]. A
                // part that int.Parse rejects throws, and the catch below wraps that in
                // OperationFailedException.
                _collapsedCategories = _settingsManager.CollapsedCategories == string.Empty
                    ? new List<int>()
                    : _settingsManager.CollapsedCategories.Split(',').Select(s => int.Parse(s)).ToList();

                _recentlyUsedTemplatesIds = _settingsManager.RecentlyUsedTemplates == string.Empty
                    ? new List<int>()
                    : _settingsManager.RecentlyUsedTemplates.Split(',').Select(s => int.Parse(s)).ToList();

                _recentlyUsedTemplates = new List<TemplateViewModel>();

                GetTemplatesResponse templatesResponse    = await _templateRepository.GetTemplatesAsync(false);
                // The repository's category call is synchronous, so it runs on a thread-pool
                // thread through Task.Run and is awaited.
                GetTemplateCategoriesResponse categories  = await Task.Run(this.GetCategoriesFromTemplates);
                
                //Initialize categories
                _categories = categories.TemplateCategories
                                        .OrderBy(c => c.name)
                                        .Select(c =>
                                                    new CategoryViewModel(c, templatesResponse.Templates.Where(t => t.categoryId == c.id)
                                                                                              .OrderBy(t => t.name)
                                                                                              .Select(t => new TemplateViewModel(t))
                                                                                              .ToArray())
                                           ).ToArray();

                PqTemplate[] pqTemplates = await _templateRepository.GetPqTemplatesAsync(false);

                _pqTemplates = pqTemplates.OrderBy(t => t.name).Select(t => new TemplateViewModel(t)).ToArray();
                
                //Populate recently used templates.
                foreach (var item in _recentlyUsedTemplatesIds)
                {                    
                    var addTemplate = templatesResponse.Templates.Where(t => t.id == item).FirstOrDefault();

                    if (addTemplate != null)
                        _recentlyUsedTemplates.Add(new TemplateViewModel(addTemplate));

                    var addPqTemplate = pqTemplates.Where(t => t.id == item).FirstOrDefault();
                    
                    if (addPqTemplate != null)
                        _recentlyUsedTemplates.Add(new TemplateViewModel(addPqTemplate));
                }
            }
            catch (BuddyNonCriticalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new OperationFailedException("Loading templates", ex);
            }

            // The field is set directly instead of through CategoryFilter. This means filtering
            // runs even when the filter already held AllTemplates, which the setter would skip.
            _categoryFilter = TemplateCategoryFilter.AllTemplates;
            this.FilterTemplates();
        }

        public TemplateViewModel SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // The comparison is taken before SetProperty stores the new value.
                // ApplySelectedTemplate therefore runs only when a different reference is
                // assigned.
                bool triggerChanged = _selectedTemplate != value;

                SetProperty(ref _selectedTemplate, value);
                OnPropertyChanged("InnerText");

                if (triggerChanged)
                    ApplySelectedTemplate();
            }
        }

        public ITemplateListItemViewModel SelectedItem
        {
            get => _selectedItem;
            set => _ = SetSelectedItemAsync(value);
        }
        
        /// <summary>
        /// async void lets the setter start the fetch without waiting for it. An exception from
        /// ApplySelectedTemplateAsync is raised on the synchronization context, not to whoever
        /// assigned SelectedTemplate.
        /// </summary>
        private async void ApplySelectedTemplate()
        {
            await ApplySelectedTemplateAsync();
        }

        private async Task ApplySelectedTemplateAsync()
        {
            // Assigning the text re-runs FilterTemplates, so the list narrows to templates whose
            // names contain the chosen name.
            if (SelectedTemplate != null)
                SelectedTemplateText = SelectedTemplate.Name;

            // There are three cases. Null reports null, and a questionnaire template is reported
            // as it stands. Any other template is fetched in full by id before TemplateChanged is
            // raised.
            if (SelectedTemplate == null)
                TemplateChanged?.Invoke(this, null);
            else if (IsPqTemplateSelected())
                TemplateChanged?.Invoke(this, SelectedTemplate?.Template);
            else
            {
                try
                {
                    int? id = SelectedTemplate?.Template.id;

                    TordeNia.Widget.MessageTemplates.Template templateFile = id.HasValue
                            ?
                            (await _templateRepository.GetTemplateAsync(id.Value)).Template
                             : null;

                    TemplateChanged?.Invoke(this, templateFile);
                }
                catch (BuddyNonCriticalException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Wraps fetch failures the same way InitializeAsync wraps load failures,
                    // letting BuddyNonCriticalException through untouched.
                    throw new OperationFailedException("Fetching tempate", ex);
                }
            }
        }

        /// <summary>
        /// state must be a boxed int questionnaire id, or the cast throws. The drop-down is closed
        /// and the preview hidden while the modal viewer is open, then both are shown again after
        /// it closes.
        /// </summary>
        private void ExecutePreviewPatientQuestionnaire(object state)
        {
            IsDropDownOpen = false; 
            int item = (int)state;

            HidePQPreview?.Invoke(this, EventArgs.Empty);

            var window = _patientQuestionnaireViewerWindowFactory();

            window.PatientQuestionnaireId = item;
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ShowDialog blocks until the viewer closes, so the drop-down reopens only afterwards.
            Nullable<bool> dialogResult = window.ShowDialog();

            window.Close();

            IsDropDownOpen = true;

            ShowPQPreview?.Invoke(this, EventArgs.Empty);
        }

        private void ExecuteManageTemplates(object obj)
        {
            // Hands template management to whoever handles ManageTemplatesEvent, passing this view
            // model as the event's argument.
            _eventAggregator.Publish(new ManageTemplatesEvent(this));
        }

        /// <summary>
        /// A category header toggles its collapse state and the selection then reverts. A template
        /// becomes SelectedTemplate. Any other value, including null, only updates the stored
        /// selected item.
        /// </summary>
        private async Task SetSelectedItemAsync(ITemplateListItemViewModel value)
        {
            var oldValue = _selectedItem;
            SetProperty(ref _selectedItem, value, nameof(SelectedItem));

            var category = value as CategoryViewModel;

            if (category != null)
            {                  
                // The saved list is updated from the state before ShowHideTemplate toggles it. A
                // visible list is about to collapse, so its id is added; a hidden list is about to
                // expand, so its id is removed.
                if (!category.IsTemplateListVisible)
                    _collapsedCategories.Remove(category.TemplateCategory.id);
                else
                    _collapsedCategories.Add(category.TemplateCategory.id);                    

                _settingsManager.CollapsedCategories =
                    string.Join(",", _collapsedCategories);

                category.ShowHideTemplate();                   
               
                // The previous selection is put back through the dispatcher after the current
                // work, so a clicked category header does not stay selected.
                RestoreSelectedItem();

                return;
            }

            var template = value as TemplateViewModel;

            if (template != null)
            {
                this.SelectedTemplate = template;

                // The drop-down closes once a template is chosen; header clicks leave it open.
                IsDropDownOpen = false;
            }

            void RestoreSelectedItem()
            {
                _dispatchProvider.BeginInvoke(() => SetProperty(ref _selectedItem, oldValue, nameof(SelectedItem)));
            }
        }

        #endregion

        #region Public Methods

        //Asynchronously dispatch (we don't need to wait for the response)
        public async void PrePopulateTemplate(int id)
        {
            // Questionnaire templates are searched first, then the templates in every loaded
            // category. If the id matches neither, null is passed, which only clears SelectedItem.
            var pqTemplate = Templates.OfType<TemplateViewModel>().Where(s => s.Template.id == id).FirstOrDefault();

            if (pqTemplate != null)
            {
                await SetSelectedItemAsync(pqTemplate);
                return;
            }

            var nonPqTemplate = _categories.SelectMany(c => c.TemplateViewModels).Where(s => s.Template.id == id).FirstOrDefault();

            await SetSelectedItemAsync((ITemplateListItemViewModel)nonPqTemplate);
        }

        private GetTemplateCategoriesResponse GetCategoriesFromTemplates()
        {
            // Runs on a thread-pool thread when InitializeAsync calls it through Task.Run.
            return _templateRepository.GetTemplatesCategories(false);
        }

        private void ExecuteReset(object obj)
        {
            this.Reset();
        }

        public void Reset()
        {
            // Clearing the text restores the full list before SelectedTemplate is cleared. That
            // raises TemplateChanged with null if a template was selected, and TemplateReset comes
            // last.
            this.SelectedItem = null;
            this.SelectedTemplateText = string.Empty;
            this.SelectedTemplate = null;
            TemplateReset?.Invoke(this, EventArgs.Empty);
        }

        private bool IsPqTemplateSelected() => SelectedTemplate?.Template is PqTemplate;

        /// <summary>
        /// Lists the categories of the current filter with the templates whose name holds the text typed;
        /// a collapsed category shows its name only.
        /// </summary>
        private void FilterTemplates()
        {
            // Before InitializeAsync has loaded categories there is nothing to list, and Items
            // keeps its old value.
            if (_categories == null)
                return;

            var text = SelectedTemplateText ?? string.Empty;
            // The Pqs filter lists only a Questionnaires category. Any other value puts Recently
            // used before the loaded categories, which are in name order. Both extra categories
            // are newly built on each call.
            var categories = _categoryFilter == TemplateCategoryFilter.Pqs
                ? new[] { new CategoryViewModel(new TemplateCategory { id = _questionnairesID, name = "Questionnaires" }, _pqTemplates) }
                : new[] { new CategoryViewModel(new TemplateCategory { id = _recentlyUsedId, name = "Recently used" }, _recentlyUsedTemplates) }.Concat(_categories);

            var items = new List<ITemplateListItemViewModel>();
            foreach (var category in categories)
            {
                // Matching is a case-insensitive substring test, and a null name counts as empty.
                // For example, "lab" matches "Lab results" and "Collab note", while empty text
                // matches every template.
                var templates = category.TemplateViewModels.Where(t => (t.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                // A category with no matching template is left out, header included.
                if (templates.Count == 0)
                    continue;

                // A category is expanded unless its id is in _collapsedCategories. The same flag
                // goes to the header and each of its templates, so a collapsed category shows only
                // its header.
                var isExpanded = !_collapsedCategories.Contains(category.TemplateCategory.id);
                category.IsTemplateListVisible = isExpanded;
                templates.ForEach(t => t.IsTemplateVisible = isExpanded);

                items.Add(category);
                items.AddRange(templates);
            }

            Items = items;
        }
        #endregion


        /// <summary>
        /// Gets or sets the current subject area filter.
        /// </summary>
        /// <value>
        /// The subject area.
        /// </value>
        public TemplateCategoryFilter CategoryFilter
        {
            get => _categoryFilter;
            set
            {
                // The list is refiltered only when the value actually changes, because the check
                // is made before SetProperty stores it.
                bool triggerFilter = _categoryFilter != value;

                SetProperty(ref _categoryFilter, value);

                if (triggerFilter)
                    this.FilterTemplates();
            }
        }
    }
}
