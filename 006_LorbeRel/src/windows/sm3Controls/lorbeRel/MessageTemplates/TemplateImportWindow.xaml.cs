#pragma warning disable CS4014

using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessageTemplates;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessageTemplates
{
  /// <summary>
  /// Interaction logic for TemplateImportWindow.xaml
  /// </summary>
  public partial class TemplateImportWindow : Window
  {
    /// <summary>
    /// Rows from the last file import that passed every check, in file order; it stays null until
    /// the first import, is rebuilt on each import, and btnSave_Click walks it in order.
    /// </summary>
    private List<Template> templates;
    /// <summary>
    /// Templates already on the server, used to flag duplicate names during a file import; it
    /// starts empty, RefreshTemplates replaces it on an OK response, and btnSave_Click appends
    /// every template it creates.
    /// </summary>
    private List<ListTemplate> existingTemplates = new List<ListTemplate>();

    /// <summary>
    /// SelectedTabProperty Dependency Property
    /// </summary>
    public static readonly DependencyProperty SelectedTabProperty = DependencyProperty.Register("SelectedTab", typeof(TabItem), typeof(TemplateImportWindow), new PropertyMetadata(new PropertyChangedCallback(OnSelectedTabChangedAsync)));

    public TemplateImportWindow()
    {
      InitializeComponent();
      // The toolbar handlers are attached only after InitializeComponent, because named XAML
      // elements are not created before that call.
      toolbar.WindowDragged += Toolbar_WindowDragged;
      toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
      toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;

      // Subscribe to event of template name changing
      iptxtTemplateName.TextChanged += IptxtTemplateName_TextChanged;
    }

    // For active tabitem update
    public TabItem SelectedTab
    {
      get { return (TabItem)GetValue(SelectedTabProperty); }
      set { SetValue(SelectedTabProperty, value); }
    }

    private void IptxtTemplateMessage_TextChanged(object sender, EventArgs e)
    {
    }

    private void IptxtTemplateName_TextChanged(object sender, EventArgs e)
    {
    }

    private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
    {
      this.Close();
    }

    private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
    {
      try
      {
        // A failure to open the link is caught and passed to LogService.Error with this window, so
        // the click never ends in an unhandled exception.
        Process.Start(Strings.EB_GP_BUDDY_SUPPORT_URL);
      }
      catch (Exception exception)
      {
        LogService.Error("LorbeRel", "Error Loading Link", exception.ToString(), "", "Link Failed!", this);
      }
    }

    private void Toolbar_WindowDragged(object sender, EventArgs e)
    {
      WindowsHelper.DragWindow(this);
    }

    /// <summary>
    /// Parses the chosen file record by record and shows every row in lvTemplates: red with a
    /// tooltip listing its problems if any check fails, black otherwise. Only black rows are kept
    /// in templates, and btnSave is enabled only when no row in the whole file was flagged.
    /// </summary>
    private void btnImport_Click(object sender, RoutedEventArgs e)
    {
      string Filename = "";
      bool Abort = false;
      Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
      dlg.Filter = Strings.MSG_TEMPLATE_IMPORT_FILTER;
      // ShowDialog returns a nullable bool, so both false and null count as a cancel; the method
      // returns before anything is reset, and the previous import stays as it was.
      if (dlg.ShowDialog(App.Current.MainWindow) == true)
      {
        // Open document
        Filename = dlg.FileName;
      }
      else
      {
        return;
      }

      try
      {
        // The list is reset here, and lvTemplates a few lines below, so a second import replaces
        // the rows of the first instead of adding to them.
        templates = new List<Template>();

        int ID = 1;
        using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(Filename))
        {
          parser.SetDelimiters(Strings.MSG_TEMPLATE_COLUMN_SPLIT_CHAR);
          // With the checkbox ticked, a delimiter inside a quoted field does not split that field;
          // with it unticked, quotes are ordinary characters.
          parser.HasFieldsEnclosedInQuotes = cbHasTextDelimiters.IsChecked == true;
          var flag = cbHasHeaders.IsChecked == true;
          GridView gridView = new GridView();
          // With the header option ticked, the first record is read and discarded before the data
          // rows.
          if (flag)
          {
            _ = parser.ReadFields();
          }
          lvTemplates.Items.Clear();
          while (!parser.EndOfData)
          {
            var fields = parser.ReadFields();
            // This check runs before any fields[n] is read, so a row that is too short never
            // reaches the indexing below. For example, a 5-field row fails here, is shown as an
            // empty red Template with the field-count tooltip, and the loop moves on.
            if (fields.Length < 6 || fields.Length <= Strings.MSG_TEMPLATE_DEFIN_VARIABLE_COLUMN)
            {
              // One flagged row is enough to leave btnSave disabled for the whole file, not only
              // for that row.
              Abort = true;
              ListViewItem shortRow = new ListViewItem();
              shortRow.Content = new Template();
              shortRow.Foreground = System.Windows.Media.Brushes.Red;
              shortRow.ToolTip = $"Warning Template Not Valid - Incorrect number of fields ({fields.Length}) - Should be 6-9";
              lvTemplates.Items.Add(shortRow);
              ID += 1;
              continue;
            }
            var errorMsgCellIssue = false;
            // Each failed check below appends its own line, so a single row's tooltip can list
            // several problems at once.
            var errorMessage = new StringBuilder();
            // Name is column 0
            if (fields[0].Trim().Length == 0)
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Warning Template Not Valid - Blank Name, Column A");
            }

            // Category is column 1
            if (fields[1].Trim().Length == 0)
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Warning Template Not Valid - Blank Category, Column B");
            }

            // Message is column 2
            if (fields[2].Trim().Length == 0)
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Warning Template Not Valid - Blank Message, Column C");
            }

            // Forwards is optional but must be true or false if present
            if (fields[4].Trim().Length > 0 && fields[4].Trim().Length != Strings.MAX_FORWARD_CHARS)
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Warning Template Not Valid - Forward, Column E must be blank or \"{Strings.MSG_TEMPLATE_FORWARD}\"");
            }

            // If present must be contains none of first name of Heading, +any-variable+ or Date of Birth only
            if (fields[5].Trim().Length > 0)
            {
              if (fields[5].IndexOf(Strings.TEMPLATE_NAME_VARIABLE)!=-1)
              {
                errorMsgCellIssue = true;
                errorMessage.AppendLine($"Warning Template Not Valid - Default Response, Column F - Name Variable not supported. Must be one of {Strings.MSG_TEMPLATE_DEFAULT}, {Strings.MSG_TEMPLATE_HEADING}, {Strings.MSG_TEMPLATE_DOB} or can be left blank");
              }
              else if (fields[5].IndexOf(Strings.DOB_DELIMITER_STARTS) != -1 && fields[5].IndexOf(Strings.DOB_DELIMITER_ENDS) != -1)
              {
                errorMsgCellIssue = true;
                errorMessage.AppendLine($"Warning Template Not Valid - Default Response, Column F - Date Variable not supported. Must be one of {Strings.MSG_TEMPLATE_DEFAULT}, {Strings.MSG_TEMPLATE_HEADING}, {Strings.MSG_TEMPLATE_DOB} or can be left blank");
              }
            }

            // A second field-count check: it flags rows with more fields than
            // MSG_TEMPLATE_PROFCODE_COLUMN or fewer than MSG_TEMPLATE_DEFIN_VARIABLE_COLUMN.
            if (fields.Length > Strings.MSG_TEMPLATE_PROFCODE_COLUMN || fields.Length < Strings.MSG_TEMPLATE_DEFIN_VARIABLE_COLUMN)
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Warning Template Not Valid - Incorrect number of fields ({fields.Length}) - Should be 6-9");
            }

            // The names are trimmed and upper-cased on both sides, so " welcome " in the file
            // matches an existing "Welcome". Only the names in existingTemplates are compared.
            if (existingTemplates.Exists(x => x.Name.Trim().ToUpper() == fields[Strings.MSG_TEMPLATE_NAME_COLUMN].Trim().ToUpper()))
            {
              errorMsgCellIssue = true;
              errorMessage.AppendLine($"Error - Row {fields[Strings.MSG_TEMPLATE_NAME_COLUMN]} Template {fields[Strings.MSG_TEMPLATE_NAME_COLUMN]} Name Duplicate!!!");
            }

            // The Template is built even for flagged rows so that the red row still shows its
            // columns; only unflagged rows are added to templates.
            var template = new Template();
            template.Name = fields[Strings.MSG_TEMPLATE_NAME_COLUMN];
            template.Message = fields[Strings.MSG_TEMPLATE_MESSAGE_COLUMN];
            template.Category = fields[1];
            template.Forward = fields[Strings.MSG_TEMPLATE_FORWARD_COLUMN];
            template.DefaultResponse = fields[Strings.MSG_TEMPLATE_DEFAULT_RESPONSE_COLUMN];
            template.DefinableVariables = fields[Strings.MSG_TEMPLATE_DEFIN_VARIABLE_COLUMN];

            // Add in the template name column in position 1.
            ListViewItem lvi = new ListViewItem();
            lvi.Content = template;

            if (errorMsgCellIssue)
            {
              Abort = true;
              lvi.Foreground = System.Windows.Media.Brushes.Red;
              lvi.ToolTip = errorMessage.ToString();
            }
            else
            {
              lvi.Foreground = System.Windows.Media.Brushes.Black;
              templates.Add(template);
            }

            var result = lvTemplates.Items.Add(lvi);
            ID += 1;
          }
        }
        // The decision is made once, after the last row has been read, so the success dialog
        // appears only when every row passed.
        if (Abort)
        {
          btnSave.IsEnabled = false;
        }
        else
        {
          CustomMessageDialog.ShowMsg(Strings.MSG_TEMPLATE_IMPORT_COMPLETE, this, DisplayMessageType.POSITIVE);
          btnSave.IsEnabled = true;
        }
      }
      catch (FormatException ex)
      {
        // Format errors get the exception message plus a contact line as the summary; any other
        // exception falls through to the next handler, which passes an empty summary.
        var responseMessage = string.Concat(ex.Message, Environment.NewLine, Environment.NewLine, "support@helpdesk.example to report any issues!");
        LogService.Error("LorbeRel", responseMessage, ex.ToString(), "", "Import Template Failed!", this);
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Import Template Failed!", this);
      }
    }

    /// <summary>
    /// Creates each template from the last file import in order. The categories are fetched once
    /// and matched by name ignoring case; a missing category is created and added to that cached
    /// list, so later rows reuse it. For example, rows with "Sales", "sales" and "Billing", where
    /// only Billing exists, make one create-category call. The first failure stops the loop, and
    /// any templates saved before it stay created.
    /// </summary>
    private async void btnSave_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        talnoVikApi.GetTemplateCategoriesResponse itValuesCategory = Helpers.talnoVikApi.GetTemplateCategories();
        // Without an OK category list there is nothing to match names against, so the save stops
        // before any template is created.
        if (itValuesCategory.StatusCode != HttpStatusCode.OK)
        {
          LogService.Error("LorbeRel", "Save Failed", itValuesCategory.StatusCode.ToString(), "", "Save Template Failed!", this);
          return;
        }

        var count = 1;
        foreach (Template t in templates)
        {
          int categoryId = 0;
          TemplateCategory templateCategory = itValuesCategory.Value.FirstOrDefault(c => c.Name.Equals(t.Category, StringComparison.OrdinalIgnoreCase));
          if (templateCategory != null)
          {
            categoryId = templateCategory.Id;
          }
          else
          {
            // Category doesn't exist yet, create it
            ResponseTemplateCategory newCategory = await Helpers.talnoVikApi.CreateTemplateCategoryAsync(t.Category, "TRUE");
            if (newCategory.StatusCode == HttpStatusCode.OK || newCategory.StatusCode == HttpStatusCode.Created)
            {
              categoryId = newCategory.Value.Id;
              // Adding the new category to the cached list lets the FirstOrDefault lookup above
              // find it for any later row with the same category name.
              itValuesCategory.Value.Add(newCategory.Value);
            }
            else
            {
              LogService.Error("LorbeRel", "Save Failed", newCategory.StatusCode.ToString(), "", "Save Template Failed!", this);
              return;
            }
          }

          // For example, the third of five rows shows "Saving 3 of 5".
          txtStatus.Text = "Saving " + count + " of " + templates.Count();
          var result = await Helpers.talnoVikApi.CreateTemplateAsync(t.Name, t.Message, t.Forward.Trim(), categoryId);
          // Anything other than a non-null result with OK or Created stops the save; templates
          // created before it are kept.
          if (result != null && (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created))
          {
            ListTemplate lt = new ListTemplate();
            lt.CategoryId = categoryId.ToString();
            lt.Id = result.Id;
            lt.Category = t.Category;
            lt.Name = t.Name;
            lt.Forward = t.Forward.Trim();
            // Recording the created template lets a later import of the same file flag these names
            // as duplicates without reloading from the server.
            existingTemplates.Add(lt);
          }
          else
          {
            LogService.Error("LorbeRel", "Save Failed", result.StatusCode.ToString(), "", "Save Template Failed!", this);
            return;
          }
          count = count + 1;
        }

        txtStatus.Text = "";
        // count starts at 1 and goes up once per success, so count - 1 is the number saved. This
        // line is reached only when all succeeded, so four rows give "4 of 4 templates".
        CustomMessageDialog.ShowMsg(Strings.MSG_TEMPLATE_SAVE_COMPLETE + (count - 1) + " of " + templates.Count + " templates", this, DisplayMessageType.POSITIVE);
        // The view is cleared and save disabled, so the next save needs a fresh import, which
        // enables the button again.
        lvTemplates.Items.Clear();
        btnSave.IsEnabled = false;
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "Save Failed", ex.ToString(), "", "Save Template Failed!", this);
      }
    }

    private void btnDownloadImportTemplate_Click(object sender, RoutedEventArgs e)
    {
      TemplateHelper.DownloadImportTemplate(this);
    }

    async private void btnImportCampaignTemplates_Click(object sender, RoutedEventArgs e)
    {
      await RefreshCampaignTemplatesAsync();
    }

    /// <summary>
    /// Loads the names of current templates, then the campaign templates. Each campaign template
    /// gets Forward "FALSE", IsActive true, a Title padded with spaces to
    /// Strings.TEMPLATE_NAME_MAX_LENGTH, and a Name made from the trimmed Title. If that name is
    /// taken, the smallest suffix from 1 up that is still free is appended. Every chosen name is
    /// added to the taken set, so two campaign templates titled "Sale" become "Sale" and "Sale1".
    /// </summary>
    private async Task RefreshCampaignTemplatesAsync()
    {
      List<CampaignTemplate> campaignTemplates = new List<CampaignTemplate>();
      List<string> templateNames = new List<string>();
      talnoVikApi.GetTemplatesResponse apiResponseTemplates = null;
      try
      {
        apiResponseTemplates = await Helpers.talnoVikApi.GetTemplatesAsync();
        // An Unauthorized response closes the window after logging, leaving the list unbound.
        if (apiResponseTemplates.StatusCode == HttpStatusCode.Unauthorized)
        {
          LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
          this.Close();
          return;
        }

        // Names already in use
        foreach (ListTemplate existing in apiResponseTemplates.Value)
        {
          templateNames.Add(existing.Name.Trim());
        }

        var itValuesCategory = await Helpers.talnoVikApi.GetCampaignTemplatesAsync();
        campaignTemplates = itValuesCategory.Value;
        foreach (CampaignTemplate ct in campaignTemplates)
        {
          ct.Forward = "FALSE";
          ct.IsActive = true;
          if (ct.Title.Length < Strings.TEMPLATE_NAME_MAX_LENGTH)
          {
            // Only Title gets the padding: if the maximum were 10, "Promo" would gain 5 spaces,
            // while Name is built from the trimmed Title and has none.
            ct.Title = ct.Title + new string(' ', Strings.TEMPLATE_NAME_MAX_LENGTH - ct.Title.Length);
          }

          // If the name is taken, number it
          if (templateNames.Exists(t => t.Equals(ct.Title.Trim())))
          {
            int i = 1;
            // The lambda captures i itself, so each Exists call tests the current suffix. With
            // "Promo" and "Promo1" already taken, the loop stops at i = 2.
            while (templateNames.Exists(t => t.Equals(ct.Title.Trim() + i.ToString())))
            {
              i = i + 1;
            }
            templateNames.Add(ct.Title.Trim() + i.ToString());
            ct.Name = ct.Title.Trim() + i.ToString();
          }
          else
          {
            templateNames.Add(ct.Title.Trim());
            ct.Name = ct.Title.Trim();
          }
        }

        // The list view holds these CampaignTemplate objects directly, and
        // btnSaveCampaignTemplates_Click reads their Name, Description and Forward.
        lvCampaignTemplates.ItemsSource = campaignTemplates;
      }
      catch (Exception)
      {
        LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
      }
    }


    /// <summary>
    /// Saving campaign templates needs both a selection here and a chosen category;
    /// cbotemplateCategory_SelectionChanged applies the same rule when the category changes.
    /// </summary>
    private void lvCampaignTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (lvCampaignTemplates.SelectedItems.Count > 0)
      {
        if (cbotemplateCategory.SelectedItem != null)
        {
          btnSaveCampaignTemplates.IsEnabled = true;
        }
        else
        {
          btnSaveCampaignTemplates.IsEnabled = false;
        }
      }
      else
      {
        btnSaveCampaignTemplates.IsEnabled = false;
      }
      WindowsHelper.FindAndRefreshIndicators(this, this);
    }

    private void CheckAll_Click(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool, so both an unchecked and an indeterminate box clear the
      // selection.
      var allSelected = ((CheckBox)sender).IsChecked;
      if (allSelected == true)
      {
        foreach (var itemInListView in lvPresetTemplates.Items)
        {
          // The cast relies on lvPresetTemplates holding ListTemplate objects, which
          // RefreshGlobalTemplatesAsync binds.
          var lvt = ((ListTemplate)itemInListView);
          var result = lvPresetTemplates.SelectedItems.Add(lvt);
        }
      }
      else
      {
        lvPresetTemplates.SelectedItems.Clear();
      }
    }

    /// <summary>
    /// Creates every selected campaign template in the one category chosen in cbotemplateCategory,
    /// whereas the file and preset saves match or create a category per item. It stops at the first
    /// failed response.
    /// </summary>
    async private void btnSaveCampaignTemplates_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        WindowsHelper.SetFadeIn(this);

        int count = 1;
        // The save button is enabled only while a category is selected, per the two selection
        // handlers, so this cast normally has an item to work with.
        TemplateCategory selectedTemplateCategory = ((TemplateCategory)cbotemplateCategory.SelectedItem);

        foreach (CampaignTemplate item in lvCampaignTemplates.SelectedItems)
        {
          var ImportTemplateName = item.Name;
          bool needsRename = existingTemplates.Exists(x => x.Name == ImportTemplateName);

          txtImportCampaignTempatesStatus.Text = "Saving " + count + " of " + lvCampaignTemplates.SelectedItems.Count;
          var result = await Helpers.talnoVikApi.CreateTemplateAsync(ImportTemplateName, item.Description, item.Forward.Trim(), selectedTemplateCategory.Id);
          if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
          {
            count = count + 1;
          }
          else
          {
            LogService.Error("LorbeRel", "Save Failed", result.StatusCode.ToString(), "", "Save Template Failed!", this);
            return;
          }
        }
        txtImportCampaignTempatesStatus.Text = "";
        // Reached only when every create call succeeded, so the two numbers shown are equal.
        CustomMessageDialog.ShowMsg(string.Format(Strings.MSG_TEMPLATE_SAVE_COMPLETE + "{0} of {1} templates", count - 1, lvCampaignTemplates.SelectedItems.Count), this, DisplayMessageType.POSITIVE);
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Save Template Failed!", this);
      }
    }

    async private void btnImportGlobalTemplates_Click(object sender, RoutedEventArgs e)
    {
      await RefreshGlobalTemplatesAsync();
    }

    /// <summary>
    /// Does the same as RefreshCampaignTemplatesAsync for global templates, but with no padding or
    /// IsActive change. It checks Unauthorized on both calls, trims and, if needed, numbers each
    /// Name, and binds the list only when no exception occurred.
    /// </summary>
    private async Task RefreshGlobalTemplatesAsync()
    {
      List<ListTemplate> globalTemplates = new List<ListTemplate>();
      List<string> templateNames = new List<string>();
      talnoVikApi.GetTemplatesResponse itValuesCategory = null;
      try
      {
        itValuesCategory = await Helpers.talnoVikApi.GetTemplatesAsync();
        if (itValuesCategory.StatusCode == HttpStatusCode.Unauthorized)
        {
          LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
          this.Close();
          return;
        }

        // Names already in use
        foreach (ListTemplate existing in itValuesCategory.Value)
        {
          templateNames.Add(existing.Name.Trim());
        }

        // The same variable is reused for the second response; the existing names were already
        // copied into templateNames above.
        itValuesCategory = await Helpers.talnoVikApi.GetGlobalTemplatesAsync();
        if (itValuesCategory.StatusCode == HttpStatusCode.Unauthorized)
        {
          LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
          this.Close();
          return;
        }

        globalTemplates = itValuesCategory.Value;
        // The returned objects are changed in place, so the bound list shows the renamed Name and
        // Forward "FALSE".
        foreach (ListTemplate lt in globalTemplates)
        {
          lt.Forward = "FALSE";

          // If the name is taken, number it
          if (templateNames.Exists(t => t.Equals(lt.Name.Trim())))
          {
            int i = 1;
            while (templateNames.Exists(t => t.Equals(lt.Name.Trim() + i.ToString())))
            {
              i = i + 1;
            }
            templateNames.Add(lt.Name.Trim() + i.ToString());
            lt.Name = lt.Name.Trim() + i.ToString();
          }
          else
          {
            templateNames.Add(lt.Name.Trim());
            lt.Name = lt.Name.Trim();
          }
        }
      }
      catch (Exception)
      {
        LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
        return;
      }

      // This line sits outside the try and the catch returns, so a failed load leaves the previous
      // list bound.
      lvPresetTemplates.ItemsSource = globalTemplates;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        WindowsHelper.SetFadeIn(this);

        // The category list is fetched synchronously on load, so cbotemplateCategory is filled
        // before any campaign save can be enabled.
        talnoVikApi.GetTemplateCategoriesResponse itValuesCategory = Helpers.talnoVikApi.GetTemplateCategories();
        cbotemplateCategory.ItemsSource = itValuesCategory.Value;
        cbotemplateCategory.DisplayMemberPath = Strings.TEMPLATE_DISPLAY_MEMBER_NAME_PATH;
        cbotemplateCategory.SelectedValuePath = Strings.TEMPLATE_PROPERTY_NAME_ID;
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Window Loaded!", this);
      }
    }

    /// <summary>
    /// Replaces existingTemplates with the server's list only on an OK response, and then reloads
    /// the category combo box; an Unauthorized response closes the window first.
    /// </summary>
    async private void RefreshTemplates()
    {
      talnoVikApi.GetTemplatesResponse apiResponseTemplates = null;
      try
      {
        apiResponseTemplates = await Helpers.talnoVikApi.GetTemplatesAsync();
        if (apiResponseTemplates.StatusCode == HttpStatusCode.Unauthorized)
        {
          LogService.Error("LorbeRel", "", "", "", "Refreshing Templates!", this);
          this.Close();
          return;
        }

        if (apiResponseTemplates.StatusCode == HttpStatusCode.OK)
        {
          existingTemplates = apiResponseTemplates.Value;
        }
        else
        {
          LogService.Error("LorbeRel", "", apiResponseTemplates.StatusCode.ToString(), "", "Refreshing Templates!", this);
          return;
        }

        talnoVikApi.GetTemplateCategoriesResponse itValuesCategory = Helpers.talnoVikApi.GetTemplateCategories();
        cbotemplateCategory.ItemsSource = itValuesCategory.Value;
        cbotemplateCategory.DisplayMemberPath = Strings.TEMPLATE_DISPLAY_MEMBER_NAME_PATH;
        cbotemplateCategory.SelectedValuePath = Strings.TEMPLATE_PROPERTY_NAME_ID;
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Refreshing Templates!", this);
      }
    }

    /// <summary>
    /// Creates each selected preset template, matching categories by name ignoring case and
    /// creating missing ones as btnSave_Click does, but without status text and without recording
    /// the results in existingTemplates. It stops at the first failure.
    /// </summary>
    async private void btnSavePresetTemplates_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        talnoVikApi.GetTemplateCategoriesResponse itValuesCategory = Helpers.talnoVikApi.GetTemplateCategories();
        if (itValuesCategory.StatusCode != HttpStatusCode.OK)
        {
          LogService.Error("LorbeRel", "", itValuesCategory.StatusCode.ToString(), "", "Save Template Failed!", this);
          return;
        }

        int count = 1;
        foreach (ListTemplate item in lvPresetTemplates.SelectedItems)
        {
          int categoryId = 0;
          TemplateCategory templateCategory = itValuesCategory.Value.FirstOrDefault(c => c.Name.Equals(item.Category, StringComparison.OrdinalIgnoreCase));
          if (templateCategory != null)
          {
            categoryId = templateCategory.Id;
          }
          else
          {
            // Category doesn't exist yet, create it
            ResponseTemplateCategory newCategory = await Helpers.talnoVikApi.CreateTemplateCategoryAsync(item.Category, "TRUE");
            if (newCategory.StatusCode == HttpStatusCode.OK || newCategory.StatusCode == HttpStatusCode.Created)
            {
              categoryId = newCategory.Value.Id;
              itValuesCategory.Value.Add(newCategory.Value);
            }
            else
            {
              LogService.Error("LorbeRel", "Create Category Failed", newCategory.StatusCode.ToString(), "", "Save Template Failed!", this);
              return;
            }
          }

          var result = await Helpers.talnoVikApi.CreateTemplateAsync(item.Name, item.Message, item.Forward.Trim(), categoryId);
          if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
          {
            count = count + 1;
          }
          else
          {
            LogService.Error("LorbeRel", "Create Template Failed", "", "", "Save Template Failed!", this);
            return;
          }
        }

        // Shown only when every selected item was saved, so count - 1 equals the selection count.
        CustomMessageDialog.ShowMsg(string.Format(Strings.MSG_TEMPLATE_SAVE_COMPLETE + "{0} of {1} templates", count - 1, lvPresetTemplates.SelectedItems.Count), this, DisplayMessageType.POSITIVE);
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Save Template Failed!", this);
      }
    }

    private void lvPresetTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (lvPresetTemplates.SelectedItems.Count > 0)
      {
        // The preset save needs at least one selected item and, unlike the campaign save, no
        // category choice.
        btnSavePresetTemplates.IsEnabled = true;
      }
      else
      {
        btnSavePresetTemplates.IsEnabled = false;
      }
    }

    private void lvTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      WindowsHelper.FindAndRefreshIndicators(this, this);
    }

    /// <summary>
    /// Clears the preview boxes, then fills the name and message only when exactly one item is
    /// selected on the active tab; with zero or several selected, they stay empty.
    /// </summary>
    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      iptxtTemplateMessage.Text = "";
      iptxtTemplateName.Text = "";
      if (tiImportCampaignTemplates.IsSelected)
      {
        // Show the single selected template
        if (lvCampaignTemplates.SelectedItems.Count == 1)
        {
          CampaignTemplate t = (CampaignTemplate)lvCampaignTemplates.SelectedItem;
          iptxtTemplateMessage.Text = t.Description;
          iptxtTemplateName.Text = t.Name;
        }
      }
      else if (tiImportCSV.IsSelected)
      {
        // Show the single selected template
        if (lvTemplates.SelectedItems.Count == 1)
        {
          // File-import rows are ListViewItem wrappers, so the Template comes from Content, while
          // the other two lists hold their data objects directly.
          Template t = (Template)((ListViewItem)lvTemplates.SelectedItem).Content;
          iptxtTemplateMessage.Text = t.Message;
          iptxtTemplateName.Text = t.Name;
        }
      }
      else if (tiImportPresetTemplates.IsSelected)
      {
        // Show the single selected template
        if (lvPresetTemplates.SelectedItems.Count == 1)
        {
          ListTemplate t = (ListTemplate)lvPresetTemplates.SelectedItem;
          iptxtTemplateMessage.Text = t.Message;
          iptxtTemplateName.Text = t.Name;
        }
      }
    }

    private void cbotemplateCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      btnSaveCampaignTemplates.IsEnabled = cbotemplateCategory.SelectedItem != null && lvCampaignTemplates.SelectedItems.Count > 0;
    }

    private void toolbar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      try
      {
        switch (e.ChangedButton)
        {
          case System.Windows.Input.MouseButton.Left:
            // Only a single left click starts a drag; double clicks and other buttons do nothing
            // here.
            if (e.ClickCount == 1)
            {
              WindowsHelper.DragWindow(this);
            }
            break;
        }
      }
      catch (Exception ex)
      {
        LogService.Error("LorbeRel", "", ex.ToString(), "", "Failed Mouse Down", this);
      }
    }

    /// <summary>
    /// The property is registered with this window as its owner type, so d is cast to
    /// TemplateImportWindow to reach the instance method.
    /// </summary>
    async static void OnSelectedTabChangedAsync(DependencyObject d, DependencyPropertyChangedEventArgs e) => await ((TemplateImportWindow)d).OnSelectedTabChangedAsync();

    async Task OnSelectedTabChangedAsync()
    {
      // The file-import tab is not reloaded here because its list is filled only from a file.
      if (tiImportCampaignTemplates.IsSelected)
      {
        await RefreshCampaignTemplatesAsync();
      }
      else if (tiImportPresetTemplates.IsSelected)
      {
        await RefreshGlobalTemplatesAsync();
      }
    }
  }
}
