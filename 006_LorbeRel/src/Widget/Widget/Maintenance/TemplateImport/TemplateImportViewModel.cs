/*
 * Backs a template import screen: the user picks an HTML file, each table row with more than two
 * child nodes becomes an ImportedTemplate, and rows that share a group and title are flagged as
 * duplicates. On import, each ticked template's group is matched case-insensitively against the
 * repository's categories, and missing categories are created first. Any coded term on a template
 * is checked against reference data and cleared if it is not confirmed. All requests then go to
 * the repository in one call. The reply's succeeded and failed lists become a flat list of group
 * headers, each followed by its result rows, and visibility flags choose which panel the view
 * shows.
 */
using HtmlAgilityPack;
using Microsoft.Win32;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Decorators;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.MessageDialogs;
using System.Net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;
using Unity.Injection;

namespace TordeNia.Widget.Maintenance
{
  /// <summary>
  /// View model for importing templates; the parsed rows live in Templates, and DisplayTemplates is
  /// the filtered copy the grid shows and the import reads from.
  /// </summary>
  public class TemplateImportViewModel : ViewModelBase, ITemplateImportViewModel
  {  
    #region fields
    private readonly IDispatchProvider _dispatchProvider;
    private readonly IReferenceDataService _referenceDataService;
    private readonly ITemplateRepository _templateRepository;
    private readonly IBuddyLogger _logger;
    /// <summary>
    /// Category name given to rows whose group cell is empty.
    /// </summary>
    private readonly string _defaultImportGroup;
    /// <summary>
    /// Filled from the repository each time a file is parsed; reset by ParseTemplatesV2 before
    /// reloading.
    /// </summary>
    private List<Template> _existingTemplates;
    /// <summary>
    /// Category cache used to resolve group names to ids during import; new categories created
    /// during an import are appended so later rows with the same group reuse them.
    /// </summary>
    private List<TemplateCategory> _existingTemplateCategories;
    private bool _templateSelectionVisible;
    private bool _importResultsVisible;
    private bool _waitVisible;
    private bool _duplicatesFound;
    private string _waitMessage;
    private int _templatesShown;
    private string _source;
    private bool _allTemplatesSelected;
    /// <summary>
    /// When set, template bodies go through FormatKnownTags as they are parsed.
    /// </summary>
    private bool _formatKnownTags;
    #endregion

    #region Constructor

    public TemplateImportViewModel(IReferenceDataService referenceDataService, ITemplateRepository templateRepository, IDispatchProvider dispatchProvider, IBuddyLoggerFactory buddyLoggerFactory)
    {
      _defaultImportGroup = "Imported";
      _existingTemplates = new List<Template>(); 
      _existingTemplateCategories = new List<TemplateCategory>();
      CodedTermCache = new List<CodedTerm>();
      CodedTermSearchList = new List<string>();
      _referenceDataService = referenceDataService;
      _templateRepository = templateRepository;
      _dispatchProvider = dispatchProvider;
      _logger = buddyLoggerFactory.GetLoggerFor<TemplateImportViewModel>();
      Templates = new ObservableCollection<ImportedTemplate>(); 
      DisplayTemplates = new ObservableCollection<ImportedTemplate>();
      // Several flags start from BaseServices values rather than literals, so their initial state
      // depends on the running system.
      TemplateSelectionVisible = BaseServices.IsVisionSystem;
      // The import command is enabled only while at least one parsed template is ticked, see
      // CanExecuteImportTemplates.
      ImportTemplatesCommand = new RelayCommand(ExecuteImportTemplates, CanExecuteImportTemplates);
      CancelShowImportCommand = new RelayCommand(ExecuteCancelShowImport);
      SelectFileCommand = new RelayCommand(ExecuteSelectFile);
      // Closing the results panel sets its visibility from BaseServices.IsVisionSystem, which also
      // resets WaitVisible through the ImportResultsVisible setter.
      CloseResultsCommand = new RelayCommand(s => ImportResultsVisible = BaseServices.IsVisionSystem);     
    }
    #endregion

    #region Public Properties

    public bool IsDisabled => BaseServices.IsTppVaccination;

    public ICommand ShowImportCommand { get; }

    public ICommand CancelShowImportCommand { get; }

    public ICommand ImportTemplatesCommand { get; }

    public ICommand CloseResultsCommand { get; }

    public ICommand SelectFileCommand { get; }    

    public ObservableCollection<ImportedTemplate> Templates { get; set; }    

    public ObservableCollection<ImportedTemplate> DisplayTemplates { get; set; }

    /// <summary>
    /// Selects the grid filter: 0 shows every parsed template, and any other value shows only rows
    /// flagged HasDuplicate.
    /// </summary>
    public int TemplatesShown
    {
      get => _templatesShown;
      set
      { 
        _templatesShown = value;
        UpdateDisplayTemplates();
        OnPropertyChanged(nameof(TemplatesShown));
      }      
    }

    public bool DuplicatesFound
    {
      get => _duplicatesFound;
      set
      {
        _duplicatesFound = value;
        OnPropertyChanged();
      }
    }
    public bool WaitVisible
    {
      get => _waitVisible;
      set
      {
        _waitVisible = value;
        OnPropertyChanged();
      }
    }
    public string WaitMessage
    {
      get => _waitMessage;
      set
      {
        _waitMessage = value;
        OnPropertyChanged();
      }
    }
    public bool TemplateSelectionVisible
    {
      get => _templateSelectionVisible;
      set
      {
        _templateSelectionVisible = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Hiding the results panel also sets WaitVisible from BaseServices.IsTppVaccination; showing
    /// it leaves WaitVisible untouched.
    /// </summary>
    public bool ImportResultsVisible
    {
      get => _importResultsVisible;
      set
      {
        if (value == false) { WaitVisible = BaseServices.IsTppVaccination; };
        _importResultsVisible = value;
        OnPropertyChanged();
      }
    }

    public string Source
    {
      get => _source;
      set
      {
        _source = value;
        OnPropertyChanged();
        // Forces WPF to re-query CanExecute on commands, so the import button's enabled state is
        // re-evaluated after a new file is chosen.
        CommandManager.InvalidateRequerySuggested();
      }
    }
    /// <summary>
    /// Changing this ticks or unticks every row in Templates; setting the current value again
    /// leaves individual row choices alone.
    /// </summary>
    public bool AllTemplatesSelected
    {
      get => _allTemplatesSelected;
      set
      {
        var changed = value != _allTemplatesSelected;
        _allTemplatesSelected = value;
        if (changed)
        {
          Templates.ToList().ForEach(s => s.Import = value);
        }
        OnPropertyChanged();
      }
    }

    public TemplateTypeEnum TemplateTypeFilters { get; set; }

    public ObservableCollection<IResultItem> ImportResults { get; set; }
    
    private IResultItem _selectedItem;

    public IResultItem SelectedItem
    {
      get
      {
        return _selectedItem;
      }
      set 
      { 
        // Discards the task; the async work toggles groups and may revert the selection, see
        // SetSelectedItemAsync.
        _ = SetSelectedItemAsync(value);
      }
    }
    #endregion

    #region Event Handling 

    private void ExecuteCancelShowImport(object obj)
    {
      TemplateSelectionVisible = BaseServices.IsVisionSystem;
    }    

    /// <summary>
    /// Opens a file picker and, for a non-empty path, clears previous results and collections,
    /// shows the wait message and parses the file synchronously on this thread.
    /// </summary>
    private void ExecuteSelectFile(object obj)
    {
      var openFile = new OpenFileDialog();
      openFile.Multiselect = BaseServices.IsTppVaccination;
      openFile.Title = "Select Template File";
      if (openFile.ShowDialog() == true)
      {
        var filename = openFile.FileName;   
        if (!string.IsNullOrEmpty(filename))
        {        
          ImportResultsVisible = BaseServices.IsVisionSystem;
          WaitVisible = true;
          WaitMessage = "Please wait, retreiving information...";
          Templates = new ObservableCollection<ImportedTemplate>();
          DisplayTemplates = new ObservableCollection<ImportedTemplate>();
          TemplateSelectionVisible = BaseServices.IsVisionSystem;
          Source = filename;
          ParseTemplatesV2(filename);
        }
      }
    }    

    /// <summary>
    /// Builds one or two import requests per ticked row of DisplayTemplates, sends them in a single
    /// repository call and turns the reply into ImportResults; any exception is logged and shown as
    /// a network warning.
    /// </summary>
    private async void ExecuteImportTemplates(object obj)
    {
      try
      {
        TemplateFilter filter;
        List<ImportTemplateRequest> requests = new List<ImportTemplateRequest>();
        var itemsToImport = DisplayTemplates.Where(s => s.Import);
        // Request type is Practice when BaseServices.IsTppVaccination is set, otherwise User.
        if (BaseServices.IsTppVaccination)
        {
          filter = TemplateFilter.Practice;
        }
        else
        {
          filter = TemplateFilter.User;
        }
        WaitVisible = itemsToImport != null && itemsToImport.Count() > 0;
        WaitMessage = "Please wait, importing templates...";
        if (itemsToImport != null && itemsToImport.Count() > 0)
        {
          foreach (var item in itemsToImport)
          {
            // Categories match on trimmed, lower-cased names, so "Imported " and "imported"
            // resolve to the same category.
            if (_existingTemplateCategories.Where(s => s.name.Trim().ToLower() == item.Group.Trim().ToLower()).Count() == 0)
            {
              var categoryId = await CreateNewCategoryAsync(item.Group);
              _existingTemplateCategories.Add(new TemplateCategory { name = item.Group, id = categoryId });
            }
            TemplateCategory tc = _existingTemplateCategories.Where(s => s.name.Trim().ToLower() == item.Group.Trim().ToLower()).FirstOrDefault();            
            // A code that IsValidSnomed cannot confirm is dropped along with its term, so the
            // template is still imported without a code.
            if (item.Snomed != null)
            {
              var snomedExists = await IsValidSnomed(item);
              if (!snomedExists)
              {
                item.Snomed = null;
                item.SnomedTerm = null;
                item.SnomedCode = null;
              }              
            }            
            if (tc != null)
            {
              // With both flags set, two requests are produced, one with isBatch true and one with
              // isBatch false; otherwise a single request uses item.Batch.
              if (item.Individual && item.Batch) 
              {
                requests.Add(CreateImportRequest(item, tc.id, filter, item.Individual));
                requests.Add(CreateImportRequest(item, tc.id, filter, !item.Individual));
              }
              else
              {
                requests.Add(CreateImportRequest(item, tc.id, filter, item.Batch));
              }              
            }
          }          
          var tmpResponse = await _templateRepository.ImportTemplatesAsync(requests);
          if (tmpResponse.StatusCode == HttpStatusCode.OK)
          {
            ImportResults = new ObservableCollection<IResultItem>();
            // Results are grouped by template name, so a template imported as both batch and
            // individual appears once as a header with two result rows.
            var successfulImports = tmpResponse.Succeeded.GroupBy(s => s.Name);
            var failedImports = tmpResponse.Failed.GroupBy(s => s.Name); 
            foreach (var item in successfulImports)
            {              
              TemplateImportResultGroup header = new ()
              {
                ResultTitle = item.First().Name,
                Succeeded = true
              };              
              var itemList = item.ToList();             
              itemList.ForEach(s =>
              {
                TemplateImportResult parent = new ()
                {
                  TemplateName = s.Name,
                  IsBatch = s.IsBatch,
                  HasImportedCompletedSuccesfully = true
                };
                header.TemplateImportResults.Add(parent);
              });
              ImportResults.Add(header);
              // Headers and their child rows are appended to one flat collection, header first,
              // which the view renders as an expandable list.
              header.TemplateImportResults.ForEach(s => ImportResults.Add(s));
            }

            foreach (var item in failedImports)
            {
              TemplateImportResultGroup header = new ()
              {
                ResultTitle = item.First().Name,
                Succeeded = false
              };
              // Only failures that carry a Result message become child rows; a group whose entries
              // all lack one still gets its header.
              var itemList = item.Where(s => s.Result != null).ToList();
              itemList.ForEach(s =>
              {
                TemplateImportResult parent = new ()
                {
                  TemplateName = s.Name, 
                  IsBatch = s.IsBatch,
                  FailureReason = s.Result
                };
                header.TemplateImportResults.Add(parent);
              }); ;
              ImportResults.Add(header);
              header.TemplateImportResults.ForEach(s => ImportResults.Add(s));
            }         
            OnPropertyChanged(nameof(ImportResults));
            WaitVisible = false;
            ImportResultsVisible = true;
            TemplateSelectionVisible = BaseServices.IsVisionSystem;
          }
          else
          {
            // A non-OK status is treated like a connection problem: panels reset, the wait
            // indicator hides and a warning is shown.
            ImportResultsVisible = BaseServices.IsVisionSystem;
            TemplateSelectionVisible = BaseServices.IsVisionSystem;
            WaitVisible = false;
            DialogHandler.DisplayInformationMessage("Unable to import templates, please check network connection and try again.", OwningWindow, DisplayMessageType.Warning);
          }          
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Unable to import templates.");
        WaitVisible = false;
        DialogHandler.DisplayInformationMessage("Unable to import templates, please check network connection and try again.", OwningWindow, DisplayMessageType.Warning);
      }            
    }

    /// <summary>
    /// Maps a parsed template onto the repository request; type is the lower-cased enum name, such
    /// as "practice" or "user".
    /// </summary>
    private static ImportTemplateRequest CreateImportRequest(ImportedTemplate item, int categoryId, TemplateFilter filter, bool isBatch)
    {
      return new ImportTemplateRequest
      {
        name = item.Title,
        body = item.Body,
        categoryId = categoryId,
        type = filter.ToString().ToLower(),
        term = item.SnomedTerm,
        code = item.SnomedCode,
        isBatch = isBatch
      };
    }

    private bool CanExecuteImportTemplates(object arg)
    {
      // Reads Templates, not DisplayTemplates, so a ticked row hidden by the duplicate filter
      // still enables the command.
      return Templates.Where(s => s.Import).Count() > 0;
    }

    /// <summary>
    /// Nothing is held that needs saving before leaving, so this always reports success.
    /// </summary>
    public async Task<bool> ClearDownPendingDataAsync()
    {
      return true;
    }

    /// <summary>
    /// Each qualifying row's first child is the title, the second the body and the third the group;
    /// bodies may end in a [[group:code|term]] tag holding a coded term.
    /// </summary>
    private void ParseTemplatesV2(string sourceFile)
    {
      try
      {
        var document = new HtmlDocument();
        document.Load(sourceFile, Encoding.UTF8);
        _existingTemplates.Clear();
        _existingTemplateCategories.Clear();
        // Both loads start without being awaited, so the caches fill while the rows below are
        // parsed.
        LoadExistingTemplatesAsync();
        LoadCategoriesAsync();
        var rows = document.DocumentNode.SelectNodes("//tr");
        if (rows != null)
        {
          foreach (var row in rows)
          {
            if (row.ChildNodes.Count > 2)
            {
              var display = row.ChildNodes.First().InnerText;
              var content = row.ChildNodes[1].InnerText;
              var template = new ImportedTemplate();
              if (string.IsNullOrEmpty(row.ChildNodes[2].InnerText))
              {
                template.Group = _defaultImportGroup;
              }
              else
              {
                template.Group = row.ChildNodes[2].InnerText;
              }
              var isGroupRequest = false;
              var isNonSupported = false;
              template.Title = display;
              // Example: "Give dose [[group:123|Flu jab]]" yields body "Give dose ", SnomedCode
              // "123", SnomedTerm "Flu jab", and Snomed "123|Flu jab]]" including the closing
              // brackets.
              if (content.ToLower().Contains("[[group:"))
              {
                var groupStart = content.IndexOf("[[group:", StringComparison.OrdinalIgnoreCase);
                var body = content.Substring(0, groupStart);
                var group = content.Substring(groupStart + "[[group:".Length);
                // The tag needs a "|" after "[[group:"; without one the Substring call throws, the
                // catch below logs it and the remaining rows are not read.
                var separator = group.IndexOf("|");
                var groupCode = group.Substring(0, separator);
                var groupDisplay = group.Substring(separator + 1).Split(new[] { "]]" }, StringSplitOptions.None)[0];
                template.Body = _formatKnownTags ? FormatKnownTags(body) : body;
                template.Snomed = group;
                template.SnomedCode = groupCode;
                template.SnomedTerm = groupDisplay;
              }
              else
              {
                template.Body = _formatKnownTags ? FormatKnownTags(content) : content;
              }
              // The parser sets both flags to false here, so a fresh row produces a single
              // non-batch request unless the flags are changed later.
              template.Individual = isGroupRequest;
              template.Batch = isNonSupported;
              Templates.Add(template);
            }
          }
        }
        else
        {
          _logger.Warn("No templates found in the selected file.", nameof(ParseTemplatesV2));
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Unable to read the selected template file.", nameof(ParseTemplatesV2));
      }
      // Runs even after a parse error, so rows read before the failure are still checked; example:
      // two rows titled "Flu" in group "Imported" are both flagged.
      foreach (var item in Templates)
      {
        if (Templates.Where(s => s.Group == item.Group && s.Title == item.Title).Count() > 1)
        {
          item.HasDuplicate = true;
        }
      }
      // Setting TemplatesShown already rebuilds DisplayTemplates; the explicit call below repeats
      // the same rebuild.
      TemplatesShown = 0;
      UpdateDisplayTemplates();
      WaitVisible = false;
    }

    /// <summary>
    /// Replaces DisplayTemplates with a new collection instead of editing it, so property-change
    /// notifications are raised for the view to rebind.
    /// </summary>
    private void UpdateDisplayTemplates()
    {
      if (TemplatesShown == 0)
      {
        DisplayTemplates = new ObservableCollection<ImportedTemplate>(Templates.ToList());
      }
      else
      {
        DisplayTemplates = new ObservableCollection<ImportedTemplate>(Templates.Where(s => s.HasDuplicate).ToList());
      }
      DuplicatesFound = Templates.Any(s => s.HasDuplicate);
      OnPropertyChanged(nameof(DisplayTemplates));
      OnPropertyChanged(nameof(DuplicatesFound));
      OnPropertyChanged(nameof(TemplatesShown));
    }

    private async void LoadCategoriesAsync()
    {
      try
      {
        // Runs the synchronous repository call on a worker thread and appends each returned
        // category to the cache.
        var tmpResponse = await Task.Run(() => _templateRepository.GetTemplatesCategories(BaseServices.IsVisionSystem));
        tmpResponse.TemplateCategories.ForEach(tc =>
        {
          _existingTemplateCategories.Add(tc);
        });
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Unable to load template categories.");
      }
    }
     
    private async void LoadExistingTemplatesAsync()
    {
      try
      {
        // Replaces the existing-template list; failures are caught and leave the previous list in
        // place.
        var tmpResponse = await _templateRepository.GetTemplatesAsync(BaseServices.IsVisionSystem);
        _existingTemplates = tmpResponse.Templates.ToList();
      }
      catch(Exception ex)
      {
      }
    }


    /// <summary>
    /// Returns the id of a new or already existing category: an OK or Conflict reply both carry
    /// one, and other statuses throw.
    /// </summary>
    private async Task<int> CreateNewCategoryAsync(string categoryName)
    {
      TemplateFilter filter;
      // Category type is Practice when BaseServices.IsVisionSystem is set, otherwise User.
      if (BaseServices.IsVisionSystem)
      {
        filter = TemplateFilter.Practice;
      }
      else
      {
        filter = TemplateFilter.User;
      }
      try
      {
        var tempResp = await _templateRepository.PostTemplateCategoryAsync(categoryName, filter.ToString().ToLower());
        if (tempResp.StatusCode == HttpStatusCode.OK || tempResp.StatusCode == HttpStatusCode.Conflict)
        {
          return tempResp.TemplateCategory.id;
        }
        else
        {
          throw new Exception("Invalid response from server.");
        }
      }
      catch (BuddyNonCriticalException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new Exception("Invalid response from server.", ex);
      }
    }
     
    /// <summary>
    /// Confirms a template's code against reference data, remembering every searched code so each
    /// is queried at most once.
    /// </summary>
    private async Task<bool> IsValidSnomed(ImportedTemplate item)
    {
      var retVal = true;
      // A code already cached exactly once counts as valid without a lookup.
      if (CodedTermCache.Where(ct => ct.Code == item.SnomedCode).Count() == 1)
      {
        return retVal;
      }
      // A code searched before but not cached exactly once is treated as invalid without a second
      // query.
      if (CodedTermSearchList.Contains(item.SnomedCode))
      {
        retVal = false;
      }
      else
      {
        CodedTermSearchList.Add(item.SnomedCode);
        var result = await _referenceDataService.GetCodedTermsAsync(item.SnomedCode);
        result.Results.ToList().ForEach(s => CodedTermCache.Add(s));
        // Matching ignores case and surrounding spaces, but the exact check below then requires
        // identical text; example: searching "abc1" and finding "ABC1" returns false.
        var found = result.Results.FirstOrDefault(s => s.Code.ToLower() == item.SnomedCode.Trim().ToLower());
        if (found != null)
        { 
          if (found.Code != item.SnomedCode)
          {
            retVal = false;
          }
        }
        else
        {
          retVal = false;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Selecting a group header toggles its expansion and then, through the dispatcher, puts the
    /// previous selection back so a header never stays selected; other items stay selected.
    /// </summary>
    private async Task SetSelectedItemAsync(IResultItem value)
    {
      var oldValue = _selectedItem;
      SetProperty(ref _selectedItem, value, nameof(SelectedItem));
      if (value is TemplateImportResultGroup group)
      {
        group.IsExpanded = !group.IsExpanded;
        group.ShowHideTemplate();
        _dispatchProvider.BeginInvoke(() => SetProperty(ref _selectedItem, oldValue, nameof(SelectedItem)));
        return;
      }
      OnPropertyChanged(nameof(ImportResults));
    }

    #endregion

    #region others
  
    /// <summary>
    /// Case-sensitive: only lower-case "[[name]]" is rewritten to "[[Name]]", and "[[time]]" is
    /// removed outright.
    /// </summary>
    private string FormatKnownTags(string input) {
      return input.Replace("[[name]]", "[[Name]]").Replace("[[time]]", "");
    }
  
    #endregion

    #region Private Variables
       
    /// <summary>
    /// Coded terms returned by every lookup so far, used to skip repeat queries.
    /// </summary>
    private List<CodedTerm> CodedTermCache;
    /// <summary>
    /// Every code that has been sent to reference data, whether or not it matched.
    /// </summary>
    private List<string> CodedTermSearchList;

    #endregion
  }
}
