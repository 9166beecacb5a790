using HtmlAgilityPack;
using Microsoft.Win32;
using TordeNia.ClinicalSystems.Emis;
using TordeNia.ClinicalSystems.Illusion;
using TordeNia.Common.Encryption;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Illusion.Core;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Decorators;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.View.Common.Triage.Questionnaire;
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
using Unity.Attributes;
using Unity.Injection;

namespace TordeNia.Widget.Maintenance
{
  public class TemplateImportViewModel : ViewModelBase, ITemplateImportViewModel
  {  
    #region fields
    private readonly IDispatchProvider _dispatchProvider;
    private readonly IReferenceDataService _referenceDataService;
    private readonly ITemplateRepository _templateRepository;
    private readonly IBuddyLogger _logger;
    private readonly string _defaultImportGroup;
    private List<Template> _existingTemplates;
    private List<TemplateCategory> _existingTemplateCategories;
    private bool _templateSelectionVisible;
    private bool _importResultsVisible;
    private bool _waitVisible;
    private bool _duplicatesFound;
    private string _waitMessage;
    private int _templatesShown;
    private string _source;
    private bool _allTemplatesSelected;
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
      TemplateSelectionVisible = BaseServices.IsVisionSystem;
      ImportTemplatesCommand = new RelayCommand(ExecuteImportTemplates, CanExecuteImportTemplates);
      CancelShowImportCommand = new RelayCommand(ExecuteCancelShowImport);
      SelectFileCommand = new RelayCommand(ExecuteSelectFile);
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

    public int TemplatesShown
    {
      get => _templatesShown;
      set
      { 
        _templatesShown = value;
        UpdateDisplayTemplates();
        NotifyPropertyChanged(nameof(TemplatesShown));
      }      
    }

    public bool DuplicatesFound
    {
      get => _duplicatesFound;
      set
      {
        _duplicatesFound = value;
        NotifyPropertyChanged();
      }
    }
    public bool WaitVisible
    {
      get => _waitVisible;
      set
      {
        _waitVisible = value;
        NotifyPropertyChanged();
      }
    }
    public string WaitMessage
    {
      get => _waitMessage;
      set
      {
        _waitMessage = value;
        NotifyPropertyChanged();
      }
    }
    public bool TemplateSelectionVisible
    {
      get => _templateSelectionVisible;
      set
      {
        _templateSelectionVisible = value;
        NotifyPropertyChanged();
      }
    }

    public bool ImportResultsVisible
    {
      get => _importResultsVisible;
      set
      {
        if (value == false) { WaitVisible = BaseServices.IsTppVaccination; };
        _importResultsVisible = value;
        NotifyPropertyChanged();
      }
    }

    public string Source
    {
      get => _source;
      set
      {
        _source = value;
        NotifyPropertyChanged();
        CommandManager.InvalidateRequerySuggested();
      }
    }
    public bool AllTemplatesSelected
    {
      get => _allTemplatesSelected;
      set
      {
        var changed = value != _allTemplatesSelected;
        _allTemplatesSelected = value;
        if (changed)
        {
          Templates.ToList().ForEach(s => s.IsSelected = value);
        }
        NotifyPropertyChanged();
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
        _ = SetSelectedItemAsync(value);
      }
    }
    #endregion

    #region Event Handling 

    private void ExecuteCancelShowImport(object obj)
    {
      TemplateSelectionVisible = BaseServices.IsVisionSystem;
    }    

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

    private async void ExecuteImportTemplates(object obj)
    {
      try
      {
        TemplateFilter filter;
        List<ImportTemplateRequest> requests = new List<ImportTemplateRequest>();
        var itemsToImport = DisplayTemplates.Where(s => s.IsSelected);
        if (BaseServices.IsTppVaccination)
        {
          filter = TemplateFilter.ImportVaccinationAddToGroup;
        }
        else
        {
          filter = TemplateFilter.ImportSystmModelAddToGroup;
        }
        WaitVisible = true;
        WaitMessage = "Please wait, importing templates...";
        if (itemsToImport != null && itemsToImport.Count() > 0)
        {
          foreach (var item in itemsToImport)
          {
            if (_existingTemplateCategories.Where(s => s.CategoryName.Trim().ToLower() == item.TemplateCategory.ToLower()).Count() == 0)
            {
              var categoryId = await CreateNewCategoryAsync(item.TemplateCategory);
              _existingTemplateCategories.Add(new TemplateCategory { CategoryName = item.TemplateCategory, CategoryId = categoryId });
            }
            TemplateCategory tc = _existingTemplateCategories.Where(s => s.CategoryName.Trim().ToLower() == item.TemplateCategory.ToLower()).FirstOrDefault();            
            if (item.GroupReplacedCode != null)
            {
              var snomedExists = await IsValidSnomed(item);
              if (!snomedExists)
              {
                item.GroupReplacedCode = null;
                item.GroupDisplay = null;
                item.GroupDescription = null;
              }              
            }            
            if (tc != null)
            {
              if (item.IsGroupRequestTemplate && item.IsNonSupportedTemplate) 
              {
                requests.Add(new ImportTemplateRequest
                {
                  DisplayText = item.MyDisplay,
                  Content = item.MyContent,
                  CategoryId = tc.CategoryId,
                  IsHidden = false,
                  Filter = filter.ToString().ToLower(),
                  GroupName = item.CodingGroup,
                  Code = item.GroupReplacedCode,
                  IsAutoSend = false,
                  TriggerCode = String.Empty,
                  IsRequestGroupType = item.IsGroupRequestTemplate
                });
                requests.Add(new ImportTemplateRequest
                {
                  DisplayText = item.MyDisplay,
                  Content = item.MyContent,
                  CategoryId = tc.CategoryId,
                  IsHidden = false,
                  Filter = filter.ToString().ToLower(),
                  GroupName = item.CodingGroup,
                  Code = item.GroupReplacedCode,
                  IsAutoSend = false,
                  TriggerCode = String.Empty,
                  IsRequestGroupType = !item.IsGroupRequestTemplate
                });
              }
              else
              {
                requests.Add(new ImportTemplateRequest
                {
                  DisplayText = item.MyDisplay,
                  Content = item.MyContent,
                  CategoryId = tc.CategoryId,
                  IsHidden = false,
                  Filter = filter.ToString().ToLower(),
                  GroupName = item.CodingGroup,
                  Code = item.GroupReplacedCode,
                  IsAutoSend = false,
                  TriggerCode = String.Empty,
                  IsRequestGroupType = item.IsNonSupportedTemplate
                });
              }              
            }
          }          
          var tmpResponse = await _templateRepository.ImportTemplatesAsync(requests);
          if (tmpResponse.ResponseStatus == RequestApiResponseStatus.RequestAccepted)
          {
            ImportResults = new ObservableCollection<IResultItem>();
            var successfulImports = tmpResponse.Where(s => s.ErrorText == null || s.ErrorText.Trim() == String.Empty).GroupBy(s => s.DisplayText);
            var failedImports = tmpResponse.Where(s => s.ErrorText != null && s.ErrorText.Trim() != String.Empty).GroupBy(s => s.DisplayText); 
            foreach (var item in successfulImports)
            {              
              TemplateImportResultGroup header = new ()
              {
                GroupDescription = item.First().DisplayText,
                HeaderRow = true
              };              
              var itemList = item.Where(s => s.ErrorText == null || s.ErrorText.Trim() == String.Empty).ToList();             
              itemList.ForEach(s =>
              {
                TemplateImportResult parent = new ()
                {
                  GroupDescription = s.DisplayText,
                  HeaderRow = false,
                  ErrorText = s.ErrorText
                };
                header.TemplateImportResults.Add(parent);
                s.IpResults.ForEach(t =>
                {
                  TemplateImportResult child = new()
                  {
                    GroupDescription = t.DisplayText,
                    HeaderRow = false,
                    ErrorText = t.ErrorText,
                    ChildRow = true
                  };
                  parent.ChildTemplateImportResult.Add(child);
                });
              });
              ImportResults.Add(header);
              header.TemplateImportResults.ForEach(s => ImportResults.Add(s));
            }

            foreach (var item in failedImports)
            {
              TemplateImportResultGroup header = new ()
              {
                GroupDescription = item.First().DisplayText,
                HeaderRow = true
              };
              var itemList = item.Where(s => s.ErrorText != null).ToList();
              itemList.ForEach(s =>
              {
                TemplateImportResult parent = new ()
                {
                  GroupDescription = s.DisplayText, 
                  HeaderRow = false,
                  ErrorText = s.ErrorText
                };
                header.TemplateImportResults.Add(parent);
                s.IpResults.ForEach(t =>
                {
                  TemplateImportResult child = new()
                  {
                    GroupDescription = t.DisplayText,
                    HeaderRow = false,
                    ErrorText = t.ErrorText,
                    ChildRow = true
                  };
                  parent.ChildTemplateImportResult.Add(child);
                });
              }); ;
              ImportResults.Add(header);
              header.TemplateImportResults.ForEach(s => ImportResults.Add(s));
            }         
            NotifyPropertyChanged(nameof(ImportResults));
            WaitVisible = false;
            ImportResultsVisible = true;
            TemplateSelectionVisible = BaseServices.IsVisionSystem;
          }
          else
          {
            ImportResultsVisible = BaseServices.IsVisionSystem;
            TemplateSelectionVisible = BaseServices.IsVisionSystem;
            WaitVisible = false;
            IEMRWrapper.ShowMessage(TordeNia.Common.AppConstants.ApplicationName, "Failed", "Failed", "Unable to import templates, please check network connection and try again.", IEMRWrapper.MessageIcon.Warning);
          }          
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        IEMRWrapper.ShowMessage(TordeNia.Common.AppConstants.ApplicationName, "Failed", "Failed", "Unable to import templates, please check network connection and try again.", IEMRWrapper.MessageIcon.Warning);
      }            
    }

    private bool CanExecuteImportTemplates(object arg)
    {
      return Templates.Where(s => s.IsSelected).Count() > 0;
    }

    public async Task<bool> ClearDownPendingDataAsync()
    {
      return true;
    }

    private void ParseTemplatesV2(string sourceFile)
    {
      try
      {
        var document = new HtmlDocument();
        document.Load(sourceFile, Encoding.UTF8);
        _existingTemplates.Clear();
        _existingTemplateCategories.Clear();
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
                template.TemplateCategory = _defaultImportGroup;
              }
              else
              {
                template.TemplateCategory = row.ChildNodes[2].InnerText;
              }
              var isGroupRequest = false;
              var isNonSupported = false;
              template.MyDisplay = display;
              if (content.ToLower().Contains("[[group:"))
              {
                var groupStart = content.IndexOf("[[group:");
                var body = content.Substring(0, groupStart);
                var group = content.Substring(groupStart + "[[group:".Length);
                var separator = group.IndexOf("|");
                var groupCode = group.Substring(0, separator);
                var groupDisplay = group.Substring(separator + 1, group.Length - separator - 1);
                template.MyContent = _formatKnownTags ? FormatKnownTags(body) : body;
                template.GroupReplacedCode = group;
                template.GroupDescription = groupCode;
                template.GroupDisplay = groupDisplay;
              }
              else
              {
                template.MyContent = _formatKnownTags ? FormatKnownTags(content) : content;
              }
              template.IsGroupRequestTemplate = isGroupRequest;
              template.IsNonSupportedTemplate = isNonSupported;
              Templates.Add(template);
            }
          }
        }
        else
        {
          _logger.Warning("No templates found in the selected file.", nameof(ParseTemplatesV2));
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Unable to read the selected template file.", nameof(ParseTemplatesV2));
      }
      foreach (var item in Templates)
      {
        if (Templates.Where(s => s.TemplateCategory == item.TemplateCategory && s.MyDisplay == item.MyDisplay).Count() > 1)
        {
          item.IsDuplicateTemplate = true;
        }
      }
      TemplatesShown = 0;
      UpdateDisplayTemplates();
    }

    private void UpdateDisplayTemplates()
    {
      if (TemplatesShown == 0)
      {
        DisplayTemplates = new ObservableCollection<ImportedTemplate>(Templates.ToList());
      }
      else
      {
        DisplayTemplates = new ObservableCollection<ImportedTemplate>(Templates.Where(s => s.IsDuplicateTemplate).ToList());
      }
      DuplicatesFound = Templates.Any(s => s.IsDuplicateTemplate);
      NotifyPropertyChanged(nameof(DisplayTemplates));
      NotifyPropertyChanged(nameof(DuplicatesFound));
      NotifyPropertyChanged(nameof(TemplatesShown));
    }

    private async void LoadCategoriesAsync()
    {
      var tmpResponse = await Task.Run(() => _templateRepository.GetTemplatesCategories(BaseServices.IsVisionSystem));
      tmpResponse.ForEach(tc =>
      {
        _existingTemplateCategories.Add(tc);
      });
    }
     
    private async void LoadExistingTemplatesAsync()
    {
      try
      {
        var tmpResponse = await _templateRepository.GetTemplatesAsync(BaseServices.IsVisionSystem);
        _existingTemplates = tmpResponse.ToList();
      }
      catch(Exception ex)
      {
      }
    }


    private async Task<int> CreateNewCategoryAsync(string categoryName)
    {
      TemplateFilter filter;
      if (BaseServices.IsVisionSystem)
      {
        filter = TemplateFilter.Vision;
      }
      else
      {
        filter = TemplateFilter.Clinician;
      }
      try
      {
        var tempResp = await _templateRepository.PostTemplateCategoryAsync(categoryName, filter.ToString().ToLower());
        if (tempResp.ResponseStatus == RequestApiResponseStatus.RequestAccepted || tempResp.ResponseStatus == RequestApiResponseStatus.RequestDuplicated)
        {
          return tempResp.Category.CategoryId;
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
     
    private async Task<bool> IsValidSnomed(ImportedTemplate item)
    {
      var retVal = true;
      if (CodedTermCache.Where(ct => ct.ReplacedCode == item.CodingGroup).Count() == 1)
      {
        return retVal;
      }
      if (CodedTermSearchList.Contains(item.CodingGroup))
      {
        retVal = false;
      }
      else
      {
        CodedTermSearchList.Add(item.CodingGroup);
        var result = await _referenceDataService.GetCodedTermsAsync(item.CodingGroup);
        result.CodedTerms.ToList().ForEach(s => CodedTermCache.Add(s));
        var found = result.CodedTerms.FirstOrDefault(s => s.SnomedId.ToString().ToLower() == item.GroupReplacedCode.Trim().ToLower());
        if (found != null)
        { 
          if (found.ReplacedCode != item.CodingGroup)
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

    private async Task SetSelectedItemAsync(IResultItem value)
    {
      var oldValue = _selectedItem;
      SetProperty(ref _selectedItem, value, nameof(SelectedItem));
      if (value is TemplateImportResultGroup group)
      {
        group.ToggleExpanded();
        _dispatchProvider.BeginInvoke(() => SetProperty(ref _selectedItem, oldValue, nameof(SelectedItem)));
        return;
      }
      NotifyPropertyChanged(nameof(ImportResults));
    }

    #endregion

    #region others
  
    private string FormatKnownTags(string input) {
      return input.Replace("[[name]]", "[[Name]]").Replace("[[time]]", "");
    }
  
    #endregion

    #region Private Variables
       
    private List<CodedTerm> CodedTermCache;
    private List<string> CodedTermSearchList;

    #endregion
  }
}
