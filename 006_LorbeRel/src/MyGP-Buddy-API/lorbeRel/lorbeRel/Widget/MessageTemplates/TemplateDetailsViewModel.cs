/*
 * Backs the panel where a user views, creates, edits, moves, deletes and AI-rewrites message
 * templates. A caller first fills the panel with RefreshTemplateDetails for an existing template
 * or with CreateTemplate for a blank one. Property setters then record edits in a shared dirty
 * flag that gates saving and cancel prompts. Saving validates the name, category and body,
 * resolves or creates the category, calls the template repository, and may delete the template's
 * old category once it has no templates left. Outcomes go out through a timed alert banner, the
 * LoadStateChange event (false before the work, true after) and the DeselectTemplate event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.MessageDialogs;
using System.Net;
using TordeNia.Widget.MyGPService.Repository;

namespace TordeNia.Widget.MessageTemplates
{
    public partial class TemplateDetailsViewModel : EditableViewModelBase, ITemplateDetailsViewModel
    {
        private readonly MessageCategoryViewModel PqCategoryViewModel;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly ITemplateRepository _templateRepository;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBuddyLogger _logger;
        private readonly ITordeNiaConnectRepository _connectRepository;
        private readonly IBuddyState _buddyState;
        private readonly Func<ImproveWithAIWindow> _improveWithAIWindowFactory;
        private readonly IDispatchProvider _dispatchProvider;

        /// <summary>
        /// True while the panel shows neither an existing template nor a new one; set at start and
        /// again after a successful create.
        /// </summary>
        private bool _isNoTemplateSelected;
        private MessageTemplateViewModel _messageTemplateViewModel;
        private string _templateName;
        private string _templateBody;
        /// <summary>
        /// Id of the template being edited; 0 while a new template is being created. The name check
        /// uses it to exclude the template itself.
        /// </summary>
        private int _templateId;
        /// <summary>
        /// Dirty flag. Most edit setters write this field directly rather than through
        /// IsTemplateDetailsChanged, so those writes raise no change notification for that
        /// property. CanSaveTemplate and the cancel paths read it.
        /// </summary>
        private bool _isTemplateDetailsChanged;
        private IEnumerable<MessageCategoryViewModel> _messageCategoryViewModels;
        private MessageCategoryViewModel _selectedMessageCategory;
        private bool _isPQTemplate;
        private bool _isTeamTemplate;
        private bool _hasTeamTemplateAccess;
        private TemplateFilter _templateFilter;
        private string _alertMessage;
        private bool _isBannerVisible;
        private bool _savingStatus;
        private bool _isCreateNewTemplate;
        private bool _isMoveTemplateVisible;
        /// <summary>
        /// Category the loaded template belonged to. After an update or delete it is checked so
        /// that a category left empty can be removed.
        /// </summary>
        private int _originalCategoryId;
        private string _originalTemplateName;
        private bool _isTemplateNameValidationError;
        private string _selectedCategoryName;
        /// <summary>
        /// Every known template, supplied by InitialiseTemplates. The duplicate-name check compares
        /// against this list.
        /// </summary>
        private List<Template> _templates;
        private readonly ITimer _timer;
        /// <summary>
        /// How long the alert banner stays up; three seconds, set in the constructor.
        /// </summary>
        private TimeSpan _waitTime;
        private bool _isTemplateNameEmpty;
        private bool _isCategoryNotSelected;
        private bool _isMessageEmpty;
        private string _templateNameValidationError;
        private CodedTerm _additionalTerm;
        private TemplateTag _selectedTag;
        private bool _isAllowedToReply;
        private bool _includeSelfbook;
        private string _additionalTermNote;
        private PqTemplate _selectedQuestionnaire;
        private bool _isDisabled;
        private bool _isBusy;

        /// <summary>
        /// Dependencies are stored before LoadSettings and LoadPQs run, because both use the
        /// repositories. The commands are created last.
        /// </summary>
        public TemplateDetailsViewModel(
            ITemplateRepository templateRepository,
            IUserConfirmationProvider userConfirmationProvider,
            ISettingsProvider settingsProvider,
            ISettingsService settingsService,
            IBuddyLoggerFactory buddyLoggerFactory,
            ITimer timer,
            Func<IAdditionalCodeViewModel> additionalCodeViewModelFactory,
            Func<ImproveWithAIWindow> improveWithAIWindowFactory,
            IEventAggregator eventAggregator,
            ITordeNiaConnectRepository connectRepository,
            IDispatchProvider dispatchProvider,
            IBuddyState buddyState)
        {
            var pqCategory = new TemplateCategory();
            pqCategory.name = "Patient Questionnaire";

            PqCategoryViewModel = new MessageCategoryViewModel(pqCategory, Enumerable.Empty<MessageTemplateViewModel>());

            _waitTime = TimeSpan.FromSeconds(3);

            _isNoTemplateSelected = true;

            _userConfirmationProvider = userConfirmationProvider;
            _settingsProvider = settingsProvider;
            _templateRepository = templateRepository;
            _eventAggregator = eventAggregator;
            _timer = timer;
            _logger = buddyLoggerFactory.GetLoggerFor<TemplateDetailsViewModel>();
            _connectRepository = connectRepository;
            _buddyState = buddyState;
            _dispatchProvider = dispatchProvider;

            // The additional-code child view model reports code and note edits back through these
            // two events. That is how coded terms enter _additionalTerm and _additionalTermNote.
            AdditionalCodeViewModel = additionalCodeViewModelFactory();
            AdditionalCodeViewModel.CodeChanged += AdditionalCodeViewModel_CodeChanged;
            AdditionalCodeViewModel.NoteChanged += AdditionalCodeViewModel_NoteChanged;

            TemplateTagsDetails = new TemplateTagsDetails();

            _improveWithAIWindowFactory = improveWithAIWindowFactory;
            // The command's can-execute check limits AI rewriting to bodies of 31 to 4999
            // characters.
            ImproveWithAICommand = new RelayCommand(async _ =>
                await ExecuteImproveWithAIAsync(), CanExecuteImproveWithAI);

            LoadSettings();

            // Runs without being awaited, so PatientQuestionnaires stays null until the repository
            // call completes and the change notification fires.
            LoadPQs();

            CancelCommand = new RelayCommand(ExecuteCancelAsync, CanExecuteCancel);
            SaveTemplateCommand = new RelayCommand(ExecuteSaveTemplateAsync, CanSaveTemplate);
            LearnMoreHereCommand = new RelayCommand(ExecuteLearnMoreHere, CanExecuteLearnMoreHere);
            DeleteTemplateCommand = new RelayCommand(ExecuteDeleteTemplateAsync, CanExecuteDelete);
            EditGreetingsAndSignatureCommand = new RelayCommand(ExecuteEditGreetingsAndSignature);
        }
        
        public bool ShowAITextRewrite { get; set; }

        public List<PqTemplate> PatientQuestionnaires { get; set; }

        /// <summary>
        /// Reads the practice info for the logged-in token and copies its AI text rewrite flag. The
        /// call is synchronous, and ShowAITextRewrite is an auto-property, so assigning it raises
        /// no change notification.
        /// </summary>
        public async void LoadSettings()
        {
            var practiceInfo = _connectRepository.GetPracticeInfo(_buddyState.LoggedInToken);

            ShowAITextRewrite = practiceInfo.EnableAITextRewrite;
        }

        /// <summary>
        /// Fetches questionnaire templates and sorts them by name for the picker. It raises
        /// PatientQuestionnaires by name because that auto-property has no notifying setter.
        /// </summary>
        public async void LoadPQs()
        {
            var pqs = await _templateRepository.GetPqTemplatesAsync(true);

            PatientQuestionnaires = pqs.OrderBy(t => t.name).ToList();

            OnPropertyChanged(nameof(PatientQuestionnaires));
        }

        public bool IsNoTemplateSelected
        {
            get => _isNoTemplateSelected;

            set => SetProperty(ref _isNoTemplateSelected, value);
        }

        public string AlertMessage
        {
            get => _alertMessage;

            set => SetProperty(ref _alertMessage, value);
        }

        public bool IsBannerVisible
        {
            get => _isBannerVisible;

            set => SetProperty(ref _isBannerVisible, value);
        }

        public MessageTemplateViewModel MessageTemplateVM
        {
            get => _messageTemplateViewModel;

            set => SetProperty(ref _messageTemplateViewModel, value);
        }

        /// <summary>
        /// Only a different value marks the template dirty and re-runs the duplicate-name check.
        /// Assigning the current name again changes nothing.
        /// </summary>
        public string TemplateName
        {
            get => _templateName;

            set
            {
                if (_templateName != value)
                {
                    SetProperty(ref _templateName, value);

                    _isTemplateDetailsChanged = true;

                    // Validation runs on every keystroke, so the duplicate warning appears before
                    // the user saves.
                    ValidateTemplateName(value);

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Any assignment marks the template dirty, even one with the same text. A non-empty body
        /// clears the empty-message error; an empty body never sets it here, because only
        /// ValidateCreateTemplateInput does.
        /// </summary>
        public string TemplateBody
        {
            get => _templateBody;

            set
            {
                SetProperty(ref _templateBody, value);

                _isTemplateDetailsChanged = true;

                if (_templateBody != string.Empty)
                {
                    IsMessageEmpty = false;
                }

                OnPropertyChanged();
            }
        }

        public IEnumerable<MessageCategoryViewModel> MessageCategoryViewModels
        {
            get => _messageCategoryViewModels;

            set => SetProperty(ref _messageCategoryViewModels, value);
        }

        public MessageCategoryViewModel SelectedMessageCategory
        {
            get => _selectedMessageCategory;

            set
            {
                SetProperty(ref _selectedMessageCategory, value);

                _isTemplateDetailsChanged = true;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds a typed category name. Save validation and GetSelectedCategoryIdAsync use it when
        /// no category is picked from the list. A non-empty value clears the missing-category
        /// error.
        /// </summary>
        public string SelectedCategoryName
        {
            get => _selectedCategoryName;

            set
            {
                SetProperty(ref _selectedCategoryName, value);

                if (_selectedCategoryName != string.Empty)
                {
                    IsCategoryNotSelected = false;
                }
            }
        }

        public bool IsPQTemplate
        {
            get => _isPQTemplate;

            set => SetProperty(ref _isPQTemplate, value);
        }

        public bool IsTeamTemplate
        {
            get => _isTeamTemplate;

            // Starts SetMoveToTemplateAsync without awaiting it. The value is stored there only
            // after any confirmation, so the getter can still return the old value right after
            // this setter returns.
            set => _ = SetMoveToTemplateAsync(value);
        }

        /// <summary>
        ///     Gets a value indicating if the template is editable depending on whether the selected template is a team or a user
        ///     template or whether the user has access to team templates.
        /// </summary>
        public bool IsTemplateEditable => HasTeamTemplateAccess || IsTeamTemplate == false;

        public bool HasTeamTemplateAccess
        {
            get => _hasTeamTemplateAccess;

            set => SetProperty(ref _hasTeamTemplateAccess, value);
        }

        public ICommand CancelCommand { get; }

        public ICommand SaveTemplateCommand { get; }

        public ICommand LearnMoreHereCommand { get; }

        public RelayCommand DeleteTemplateCommand { get; }

        public ICommand EditGreetingsAndSignatureCommand { get; }

        public RelayCommand ImproveWithAICommand { get; }
        
        public bool SavingStatus

        {
            get => _savingStatus;

            set => SetProperty(ref _savingStatus, value);
        }

        public bool IsMoveTemplateVisible
        {
            get => _isMoveTemplateVisible;

            set => SetProperty(ref _isMoveTemplateVisible, value);
        }

        public bool IsTemplateNameValidationError
        {
            get => _isTemplateNameValidationError;
            private set => SetProperty(ref _isTemplateNameValidationError, value);
        }

        public bool IsCreateNewTemplate
        {
            get => _isCreateNewTemplate;
            set => SetProperty(ref _isCreateNewTemplate, value);
        }

        public bool IsTemplateDetailsChanged
        {
            get => _isTemplateDetailsChanged;
            private set => SetProperty(ref _isTemplateDetailsChanged, value);
        }

        public event EventHandler<EventArgs> DeselectTemplate;
        public event EventHandler<InsertTagEventArgs> InsertTagSelected;
        public event EventHandler<EventArgs> TemplateSelectionChanging;
        public event EventHandler<bool> LoadStateChange;

        public string TemplateNameValidationError
        {
            get => _templateNameValidationError;
            private set => SetProperty(ref _templateNameValidationError, value);
        }

        public bool IsTemplateNameEmpty
        {
            get => _isTemplateNameEmpty;
            private set => SetProperty(ref _isTemplateNameEmpty, value);
        }

        public bool IsCategoryNotSelected
        {
            get => _isCategoryNotSelected;
            private set => SetProperty(ref _isCategoryNotSelected, value);
        }

        public bool IsMessageEmpty
        {
            get => _isMessageEmpty;
            private set => SetProperty(ref _isMessageEmpty, value);
        }
        
        public IAdditionalCodeViewModel AdditionalCodeViewModel { get; }

        public TemplateTagsDetails TemplateTagsDetails { get; }

        public IEnumerable<TemplateTag> Tags => TemplateTagsDetails.Tags;

        /// <summary>
        /// Picking a tag raises InsertTagSelected with its name so the view can insert it into the
        /// body. Setting null only clears the selection.
        /// </summary>
        public TemplateTag SelectedTag
        {
            get => _selectedTag;
            set
            {
                SetProperty(ref _selectedTag, value);
                if (value != null)
                {
                    RaiseInsertTag(value.Name);
                }
            }
        }

        /// <summary>
        /// Reply, self-book and questionnaire options exclude one another. Changing this value
        /// re-evaluates the enabled states that depend on it.
        /// </summary>
        public bool IsAllowedToReply
        {
            get => _isAllowedToReply;
            set
            {
                SetProperty(ref _isAllowedToReply, value);

                _isTemplateDetailsChanged = true;

                OnPropertyChanged(nameof(IncludeSelfbookEnabled));
                OnPropertyChanged(nameof(IsSelectQuestionnaireEnabled));

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reply can be offered only for a non-questionnaire template with self-book off and no
        /// questionnaire chosen. For example, turning IncludeSelfbook on makes this false.
        /// </summary>
        public bool IsAllowedToReplyEnabled
        {
            get
            {
                if (!IsPQTemplate
                    && !IncludeSelfbook
                    && SelectedQuestionnaire == null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IncludeSelfbook
        {
            get => _includeSelfbook;
            set
            {
                SetProperty(ref _includeSelfbook, value);

                _isTemplateDetailsChanged = true;

                OnPropertyChanged(nameof(IsAllowedToReplyEnabled));
                OnPropertyChanged(nameof(IsSelectQuestionnaireEnabled));

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors IsAllowedToReplyEnabled. Self-book can be switched only while reply is off, no
        /// questionnaire is chosen and the template is not a questionnaire template.
        /// </summary>
        public bool IncludeSelfbookEnabled 
        { 
            get 
            {
                if (!IsPQTemplate 
                    && !IsAllowedToReply
                    && SelectedQuestionnaire == null)
                {
                    return true;
                }
                return false;
            }
        }
        
        public string GreetingsText => _settingsProvider.MessageGreetingsText;

        public string SignatureText => _settingsProvider.UserSignatureText;

        /// <summary>
        /// Choosing a questionnaire forces IncludeSelfbook on, and clearing it forces
        /// IncludeSelfbook off. Any later assignment of IncludeSelfbook must therefore come after
        /// this setter runs.
        /// </summary>
        public PqTemplate SelectedQuestionnaire
        {
            get => _selectedQuestionnaire;
            set
            {
                SetProperty(ref _selectedQuestionnaire, value);

                if (value != null)
                {
                    IncludeSelfbook = true;
                }
                else
                {
                    IncludeSelfbook = false;
                }

                OnPropertyChanged(nameof(IsAllowedToReplyEnabled));
                OnPropertyChanged(nameof(IncludeSelfbookEnabled));

                _isTemplateDetailsChanged = true;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The questionnaire picker is usable only while self-book is on.
        /// </summary>
        public bool IsSelectQuestionnaireEnabled => IncludeSelfbook == true;

        /// <summary>
        /// Loads an existing template into the panel. template must not be null, because
        /// template.id is read without a check. Only a Template instance carries the self-book,
        /// coded term, note and questionnaire fields; other IMessageTemplate types leave them null
        /// or false.
        /// </summary>
        public async Task RefreshTemplateDetails(IMessageTemplate template, IEnumerable<MessageCategoryViewModel> categories, int categoryId, TemplateFilter templateFilter)
        {
            var customTemplate = template as Template;
            // The id is set before TemplateName so the duplicate-name check triggered by that
            // setter skips this template. A template keeping its own name is therefore not flagged
            // as taken.
            _templateId = template.id;
            TemplateName = template.name;
            TemplateBody = template.body;
            IsNoTemplateSelected = false;
            IsCreateNewTemplate = false;
            _originalCategoryId = categoryId;
            MessageCategoryViewModels = categories;
            // Matches the list entry by category id; if none matches, no category is selected.
            SelectedMessageCategory = categories.FirstOrDefault(t => t.TemplateCategory.id == categoryId);

            _timer.Stop();

            IsMoveTemplateVisible = false;
            // Clears the dirty state raised by the setters above. The remaining setters set the
            // field again, and the last line of the method clears it.
            IsTemplateDetailsChanged = false;

            IsTemplateNameValidationError = false;
            IsTemplateNameEmpty = false;
            IsCategoryNotSelected = false;
            IsMessageEmpty = false;

            TemplateNameValidationError = string.Empty;

            _templateFilter = templateFilter;
            // Written to the field directly so the IsTeamTemplate setter's confirmation prompt and
            // move request do not run while loading.
            _isTeamTemplate = templateFilter == TemplateFilter.Practice;

            IsAllowedToReply = template.canReply == true;
            IncludeSelfbook = customTemplate?.includeSelfbook == true;

            _additionalTermNote = customTemplate?.note;
            _additionalTerm = customTemplate?.code == null ? null : new CodedTerm { Code = customTemplate.code, Term = customTemplate.term };
            AdditionalCodeViewModel.Refresh(_additionalTerm, _additionalTermNote);

            // If the questionnaire list has not loaded yet, the lookup yields null and no
            // questionnaire is selected.
            if (customTemplate?.pqTemplateId.HasValue == true)
            {
                SelectedQuestionnaire = PatientQuestionnaires?.FirstOrDefault(pq => pq.id == customTemplate.pqTemplateId.Value);
            }
            else
            {
                SelectedQuestionnaire = null;
            }

            IsAllowedToReply = template.canReply == true;

            IncludeSelfbook = customTemplate?.includeSelfbook == true;

            _isTemplateDetailsChanged = false;
        }

        /// <summary>
        /// Resets the panel to a blank new template. It raises DeselectTemplate first so any list
        /// selection is cleared before the form is reused.
        /// </summary>
        public void CreateTemplate(IEnumerable<MessageCategoryViewModel> categories, TemplateFilter templateFilter)
        {
            RaiseDeselectTemplate();

            IsNoTemplateSelected = false;
            IsTemplateDetailsChanged = false;
            IsCreateNewTemplate = true;
            // Zero before TemplateName is set, so the duplicate-name check compares against every
            // template with a non-zero id.
            _templateId = 0;

            MessageCategoryViewModels = categories;
            SelectedMessageCategory = null;
            IsBannerVisible = false;
            SavingStatus = false;
            _originalTemplateName = TemplateName = string.Empty;
            TemplateBody = string.Empty;
            // Written to the field directly, so the setter's clearing of the category error does
            // not run.
            _selectedCategoryName = string.Empty;
            _isTeamTemplate = templateFilter == TemplateFilter.Practice;
            IsMoveTemplateVisible = true;
            IsTemplateNameEmpty = false;
            IsMessageEmpty = false;
            IsCategoryNotSelected = false;

            AdditionalCodeViewModel.Refresh(null, null);

            IncludeSelfbook = true;
            IsAllowedToReply = false;

            _additionalTerm = null;

            SelectedQuestionnaire = null;

            _isTemplateDetailsChanged = false;
        }

        /// <summary>
        /// Copies the sequence into a list, so later changes to the caller's collection do not
        /// affect name checks.
        /// </summary>
        public void InitialiseTemplates(IEnumerable<Template> templates)
        {
            _templates = templates.ToList();
        }

        /// <summary>
        ///     Checks to see if there's any unsaved changes made in Create New Template window.
        ///     Prompts confirmation for Cancel in case there are any changes made as such.
        /// </summary>
        public async Task<bool> ConfirmCancelTemplateCreationAsync()
        {
            // Returns true without asking when nothing changed. A true result also clears the
            // dirty flag so the next template starts clean.
            bool response;

            if (IsTemplateDetailsChanged)
            {
                response = await _userConfirmationProvider.ConfirmAsync(this, "Any unsaved changes to the previous template will be lost. Do you want to continue?", "Yes", "No");
            }
            else
            {
                response = true;
            }

            if (response)
            {
                IsTemplateDetailsChanged = false;
            }

            return response;
        }

        /// <summary>
        /// A new template can always be attempted, with validation deciding at save time. An
        /// existing template needs a recorded edit.
        /// </summary>
        private bool CanSaveTemplate(object arg)
        {
            if (_isCreateNewTemplate)
            {
                return true;
            }
            else
            {
                return _isTemplateDetailsChanged;
            }
        }

        /// <summary>
        /// Returns before LoadStateChange is raised when validation fails, so the busy state is
        /// never entered for invalid input.
        /// </summary>
        private async void ExecuteSaveTemplateAsync(object obj)
        {
            if (!ValidateCreateTemplateInput())
            {
                return;
            }

            LoadStateChange?.Invoke(this, false);

            if (_isCreateNewTemplate)
            {
                await CreateTemplateAsync();

                IsTemplateDetailsChanged = false;

                LoadStateChange?.Invoke(this, true);
            }
            else
            {
                await UpdateTemplateAsync();

                LoadStateChange?.Invoke(this, true);
            }
        }

        private bool ValidateCreateTemplateInput()
        {
            // Re-checks the name against the current template list and sets the empty and
            // duplicate flags. A whitespace-only name is flagged as empty here even though the
            // exact-empty check below does not match it.
            ValidateTemplateName(_templateName);

            if (_templateName == string.Empty)
            {
                TemplateNameValidationError = "Please complete this field";
                IsTemplateNameEmpty = true;
                IsTemplateNameValidationError = true;
            }
            // The category requirement is judged from the typed name, not from
            // SelectedMessageCategory.
            IsCategoryNotSelected = SelectedCategoryName == string.Empty;
            IsMessageEmpty = TemplateBody == string.Empty;
            // Reports every failing field at once rather than stopping at the first one. For
            // example, an empty name and an empty body set both error flags before false is
            // returned.
            if (IsTemplateNameEmpty || IsTemplateNameValidationError || IsMessageEmpty || IsCategoryNotSelected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Flags an empty name, and a name that another of the templates already has.
        /// </summary>
        private void ValidateTemplateName(string templateName)
        {
            // Whitespace-only counts as empty, and an empty name is never reported as taken.
            IsTemplateNameEmpty = string.IsNullOrWhiteSpace(templateName);

            // Trims both sides and ignores case under the current culture, and skips the template
            // with the current id. For example, "Flu Reminder " clashes with another template
            // named "flu reminder", but not with itself when editing. If no list was supplied, no
            // name is ever taken.
            var isTaken = !IsTemplateNameEmpty && _templates != null
                && _templates.Any(t => t.id != _templateId && string.Equals(t.name?.Trim(), templateName.Trim(), StringComparison.CurrentCultureIgnoreCase));

            TemplateNameValidationError = isTaken ? "A template with this name already exists" : string.Empty;
            IsTemplateNameValidationError = isTaken;
        }

        private async Task UpdateTemplateAsync()
        {
            // The filter name is lowercased for the repository; for example,
            // TemplateFilter.Practice becomes "practice".
            var templateFilter = _templateFilter.ToString().ToLower();

            try
            {
                SavingStatus = true;

                // May create a category on the server before the template is updated.
                var selectedCategoryId = await GetSelectedCategoryIdAsync();

                var response = await _templateRepository.UpdateTemplateAsync(TemplateName, TemplateBody, templateFilter,
                                                                  _templateId, selectedCategoryId, SelectedQuestionnaire?.id,
                                                                  _additionalTerm?.Code, _additionalTerm?.Term,
                                                                  IsAllowedToReply, IncludeSelfbook, _additionalTermNote);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Runs only after a successful update, when the template may have left its
                    // original category and emptied it.
                    await DeleteCategoryWithoutTemplatesAsync();

                    ShowAlert("Template details updated");

                    RaiseDeselectTemplate();
                }
                else
                {
                    _logger.Error(string.Format("Failed to update template. Result: {0}, Message: {1}", response.StatusCode, response.ErrorMessage), nameof(UpdateTemplateAsync));
                    DialogHandler.DisplayInformationMessage("The template could not be saved. Please try again later.", OwningWindow, DisplayMessageType.Warning);
                }

                SavingStatus = false;
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error creating template.", e);
            }
        }

        /// <summary>
        /// A category picked from the list wins. Otherwise the typed name is matched
        /// case-insensitively against the server's categories, and a new category is created if
        /// none matches. For example, typing "flu clinic" reuses an existing "Flu Clinic" id.
        /// </summary>
        private async Task<int> GetSelectedCategoryIdAsync()
        {
            if (SelectedMessageCategory != null)
            {
                return SelectedMessageCategory.TemplateCategory.id;
            }

            var selectedCategory = await GetCategoryDetailsAsync(SelectedCategoryName);

            return selectedCategory == null
                ? await CreateNewCategoryAsync(SelectedCategoryName)
                : selectedCategory.id;
        }

        private async Task CreateTemplateAsync()
        {
            // Team templates go to the practice filter and all others to the user filter, both
            // lowercased.
            var templateFilter = IsTeamTemplate
                ? TemplateFilter.Practice.ToString().ToLower()
                : TemplateFilter.User.ToString().ToLower();

            try
            {
                var selectedCategoryId = await GetSelectedCategoryIdAsync();

                SavingStatus = true;

                var response = await _templateRepository.CreateTemplateAsync(TemplateName, TemplateBody, templateFilter,
                                                                  selectedCategoryId, SelectedQuestionnaire?.id,
                                                                  _additionalTerm?.Code, _additionalTerm?.Term,
                                                                  IsAllowedToReply, IncludeSelfbook, _additionalTermNote);

                // Only on success does the panel return to the no-template state. On either
                // outcome the flags below are reset and DeselectTemplate is raised.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ShowAlert("Template has been created");

                    IsNoTemplateSelected = true;
                    IsCreateNewTemplate = false;
                }
                else
                {
                    _logger.Error(string.Format("Failed to create template. Result: {0}, Message: {1}", response.StatusCode, response.ErrorMessage), nameof(CreateTemplateAsync));
                    DialogHandler.DisplayInformationMessage("The template could not be saved. Please try again later.", OwningWindow, DisplayMessageType.Warning);
                }

                SavingStatus = false;
                IsTemplateDetailsChanged = false;

                RaiseDeselectTemplate();

                SelectedCategoryName = string.Empty;
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error creating template.", e);
            }
        }

        /// <summary>
        /// A Conflict response is accepted like OK and its returned category id is used, so a name
        /// that already exists on the server still yields an id. The category is always posted
        /// under the user filter.
        /// </summary>
        private async Task<int> CreateNewCategoryAsync(string categoryName)
        {
            try
            {
                var response = await _templateRepository.PostTemplateCategoryAsync(categoryName, TemplateFilter.User.ToString().ToLower());

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Conflict)
                {
                    return response.TemplateCategory.id;
                }

                throw new Exception("Error creating new category.");
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error creating new category.",e);
            }
        }

        private async Task<TemplateCategory> GetCategoryDetailsAsync(string categoryName)
        {
            // The repository call is synchronous, so Task.Run moves it to a thread-pool thread
            // while the caller awaits. The first case-insensitive name match is returned, or null.
            var result = await Task.Run(() => _templateRepository.GetTemplatesCategories(true));

            return result.TemplateCategories.FirstOrDefault(t => t.name.Equals(categoryName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Opens the rewrite window modally over the owning window with the current body. Only an
        /// accepted dialog (true) replaces the body, and that marks the template dirty through the
        /// TemplateBody setter.
        /// </summary>
        private async Task ExecuteImproveWithAIAsync()
        {
            IsBusy = true;

            var improveWithAIWindow = _improveWithAIWindowFactory();
            improveWithAIWindow.SourceText = TemplateBody;
            improveWithAIWindow.Owner = OwningWindow;
            improveWithAIWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            var result = improveWithAIWindow.ShowDialog();
            if (result == true)
            {
                TemplateBody = improveWithAIWindow.RewrittenText;
            }

            IsBusy = false;
        }

        public bool IsDisabled => _isDisabled;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// The flag is changed and announced through the dispatch provider. IsDisabled has no
        /// setter, so this method is the only way to change it.
        /// </summary>
        public void SetDisabled(bool value)
        {
            _dispatchProvider.BeginInvoke(() =>
            {
                _isDisabled = value;
                OnPropertyChanged(nameof(IsDisabled));
            });
        }

        /// <summary>
        /// Whitespace-only text is rejected; otherwise the raw length must be strictly between 30
        /// and 5000. For example, 30 characters fails, 31 passes, 4999 passes and 5000 fails.
        /// </summary>
        private bool CanExecuteImproveWithAI(object arg)
        {
            if (!string.IsNullOrWhiteSpace(TemplateBody))
            {
                int charCount = TemplateBody.Length;
                return charCount > 30 && charCount < 5000;
            }
            return false;
        }

        private bool CanExecuteCancel(object arg)
        {
            return true;
        }

        /// <summary>
        /// New templates go through CancelCreateTemplate. An edited existing template asks first
        /// and stays open if the user declines. An unchanged template is deselected at once.
        /// </summary>
        private async void ExecuteCancelAsync(object obj)
        {
            if (_isCreateNewTemplate)
            {
                CancelCreateTemplate();
            }
            else if (IsTemplateDetailsChanged)
            {
                var response = await _userConfirmationProvider.ConfirmAsync(this, "Any unsaved changes to the template will be lost. Do you want to continue?", "Yes", "No");

                if (response)
                {
                    RaiseDeselectTemplate();
                }
            }
            else
            {
                RaiseDeselectTemplate();
            }
        }

        /// <summary>
        /// Asks only when something was typed. Declining leaves the new-template form untouched.
        /// </summary>
        private async void CancelCreateTemplate()
        {
            if (_isTemplateDetailsChanged)
            {
                var response = await _userConfirmationProvider.ConfirmAsync(this, "Any unsaved changes to the previous template will be lost. Do you want to continue?", "Yes", "No");
                if (!response)
                {
                    return;
                }
            }

            IsTemplateDetailsChanged = false;
            IsCreateNewTemplate = false;
            SelectedCategoryName = string.Empty;

            RaiseDeselectTemplate();
        }

        private void ExecuteLearnMoreHere(object obj)
        {
            // Passes the help URL from settings straight to Process.Start.
            var proc = Process.Start(_settingsProvider.VariableFieldsHelpUrl);
        }

        private bool CanExecuteLearnMoreHere(object arg)
        {
            return true;
        }

        /// <summary>
        /// The dirty field is cleared before listeners run, so a handler that loads another
        /// template starts from a clean state. The handler is copied to a local first so it cannot
        /// become null between the check and the call.
        /// </summary>
        private void RaiseDeselectTemplate()
        {
            _isTemplateDetailsChanged = false;

            var handler = DeselectTemplate;
            if (handler == null)
            {
                return;
            }

            handler(this, new EventArgs());
        }

        /// <summary>
        /// The prompt wording depends on whether a team template is being deleted. Declining
        /// returns before LoadStateChange is raised.
        /// </summary>
        private async void ExecuteDeleteTemplateAsync(object obj)
        {
            try
            {
                string message;
                if (_isTeamTemplate)
                {
                    message = "Are you sure you want to delete this team template?";
                }
                else
                {
                    message = "Are you sure you want to delete this?";
                }

                var response = await _userConfirmationProvider.ConfirmAsync(this, message, "Yes", "No");

                if (!response)
                {
                    return;
                }

                LoadStateChange?.Invoke(this, false);

                var result = await _templateRepository.DeleteTemplateAsync(_templateId);

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    // The deleted template may have been the last one in its category, which this
                    // check then removes.
                    await DeleteCategoryWithoutTemplatesAsync();

                    ShowAlert("Template deleted");

                    RaiseDeselectTemplate();
                }
                else
                {
                    _logger.Error(string.Format("Failed to delete template. Result: {0}, Message: {1}", result.StatusCode, result.ErrorMessage), nameof(ExecuteDeleteTemplateAsync));
                    DialogHandler.DisplayInformationMessage("The template could not be deleted. Please try again later.", OwningWindow, DisplayMessageType.Warning);
                }
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error deleting template.", e);
            }

            LoadStateChange?.Invoke(this, true);
        }

        /// <summary>
        /// Team templates can be deleted only with team template access; personal templates can
        /// always be deleted.
        /// </summary>
        private bool CanExecuteDelete(object arg)
        {
            if (_isTeamTemplate)
            {
                return HasTeamTemplateAccess;
            }
            return true;
        }

        /// <summary>
        ///  Deletes the category if there are no templates matching that category.
        /// </summary>
        private async Task DeleteCategoryWithoutTemplatesAsync()
        {
            try
            {
                // Categories are fetched again after the change so templateCount reflects it. The
                // fetch runs on a thread-pool thread because the repository call is synchronous.
                var categories = await Task.Run(() => FetchTemplateCategories());

                var originalCategory = categories.TemplateCategories.FirstOrDefault(t => t.id == _originalCategoryId);

                // A category is removed only when it is still found and its count is exactly zero.
                if (originalCategory != null && originalCategory.templateCount == 0)
                {
                    var response = await _templateRepository.DeleteTemplateCategoryAsync(originalCategory.id.ToString());
                }
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error deleting template category.", e);
            }
        }

        private void ExecuteEditGreetingsAndSignature(object obj)
        {
            // Passes this view model in the event so whoever handles it knows which panel asked
            // for the greetings editor.
            _eventAggregator.Publish(new EditGreetingsAndSignatureEvent(this));
        }

        /// <summary>
        /// Called by the alert timer: it hides the banner and stops the timer so the callback does
        /// not keep firing.
        /// </summary>
        private void Stop()
        {
            IsBannerVisible = false;

            _timer.Stop();
        }

        /// <summary>
        /// Unticking takes effect at once with no prompt. Ticking asks for confirmation and stores
        /// false if declined.
        /// </summary>
        private async Task SetMoveToTemplateAsync(bool value)
        {
            if (!value)
            {
                SetProperty(ref _isTeamTemplate, value, nameof(IsTeamTemplate));
                return;
            }

            if (!await _userConfirmationProvider.ConfirmAsync(this,
                $"Are you sure you want to add this to {System.Environment.NewLine}'Team Templates'?",
                "Yes",
                "No"))
            {
                SetProperty(ref _isTeamTemplate, false, nameof(IsTeamTemplate));
                return;
            }

            SetProperty(ref _isTeamTemplate, true, nameof(IsTeamTemplate));

            // For a new template only the flag is stored; CreateTemplateAsync later reads it to
            // choose the practice filter.
            if (_isCreateNewTemplate)
            {
                return;
            }

            try
            {
                var templateFilter = TemplateFilter.Practice.ToString().ToLower();

                SavingStatus = true;

                // Moves the existing template immediately under the practice filter. It uses the
                // category picked in the list, not a typed name, so SelectedMessageCategory is
                // expected to be set here.
                var response = await _templateRepository.UpdateTemplateAsync(TemplateName, TemplateBody, templateFilter,
                                                                  _templateId, SelectedMessageCategory.TemplateCategory.id, SelectedQuestionnaire?.id,
                                                                  _additionalTerm?.Code, _additionalTerm?.Term,
                                                                  IsAllowedToReply, IncludeSelfbook, _additionalTermNote);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ShowAlert("Template moved to Team Templates");

                    RaiseDeselectTemplate();
                }

                SavingStatus = false;
            }
            catch (BuddyNonCriticalException) { throw; }
            catch (Exception e)
            {
                throw new Exception("Error creating template.", e);
            }
        }

        /// <summary>
        /// The coded term comes from the child view model's event. It is saved with the template
        /// and marks it dirty.
        /// </summary>
        private void AdditionalCodeViewModel_CodeChanged(object sender, CodedTerm codedTermWithNote)
        {
            _additionalTerm = codedTermWithNote;

            _isTemplateDetailsChanged = true;

            OnPropertyChanged();
        }

        private void AdditionalCodeViewModel_NoteChanged(object sender, string note)
        {
            _additionalTermNote = note;

            _isTemplateDetailsChanged = true;

            OnPropertyChanged();
        }

        /// <summary>
        /// Shows the banner text and arms the timer to call Stop after _waitTime. Stop and Start
        /// follow Set, so a second alert restarts the countdown instead of inheriting the earlier
        /// one.
        /// </summary>
        private void ShowAlert(string alertMessage)
        {
            AlertMessage = alertMessage;
            IsBannerVisible = true;
            _timer.Set(Stop, _waitTime, TimeSpan.Zero);
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// No-ops when nothing subscribes; otherwise it sends the tag name to the listener that
        /// inserts it into the body.
        /// </summary>
        private void RaiseInsertTag(string tagName)
        {
            var handler = InsertTagSelected;
            if (handler == null)
            {
                return;
            }

            handler(this, new InsertTagEventArgs(tagName));
        }

        private GetTemplateCategoriesResponse FetchTemplateCategories()
        {
            return _templateRepository.GetTemplatesCategories(true);
        }
    }
}
