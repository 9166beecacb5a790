/*
 * Runs a window for browsing, filtering, creating, editing, deleting, importing and exporting
 * message templates through the widget API, using the current session ID for every call.
 * Window_Loaded fills the type combo boxes, fetches SMS settings and categories, and then puts the
 * form into read-only mode. Selecting rows in lvTemplates drives which buttons are enabled and
 * loads one template's content into the view model. MakeEditable and MakeReadOnly switch between
 * browse and edit modes, while IsNewTemplate and IsEditing tell the save handler whether to create
 * or update. LoadTemplates refreshes both the visible filtered list and _existingTemplates, which
 * ValidInput uses to check for duplicate names.
 */
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.Helpers;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessageDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;



namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Interaction logic for ManageTemplatesWindow.xaml
    /// </summary>
    public partial class ManageTemplatesWindow : Window
    {
        /// <summary>
        /// Sentinel filter value that disables type filtering in LoadTemplates; it is also the
        /// first item added to the type filter combo.
        /// </summary>
        private const string AllTemplateTypes = "all";
        /// <summary>
        /// Sentinel filter value that disables category filtering; LoadList puts it first in the
        /// category filter combo, ahead of the real category names.
        /// </summary>
        private const string AllTemplateCategories = "all";
        /// <summary>
        /// Holds the message content, the save-enabled flag and the editability flag; the same
        /// object is also the window's DataContext.
        /// </summary>
        private IManageTemplatesWindowViewModel _viewModel;

        /// <summary>
        /// Shortest message content, in characters, that both Validate and ValidInput accept; a
        /// four-character message such as "Test" is rejected.
        /// </summary>
        static readonly int MinMessageLength = 5;

        /// <summary>
        /// True while a brand-new template is being entered; btnSaveTemplate_Click then calls
        /// CreateMessageTemplate instead of UpdateMessageTemplate.
        /// </summary>
        bool IsNewTemplate;
        /// <summary>
        /// True while an existing template is being edited; it blocks single deletes and changes
        /// which selection-change branches run.
        /// </summary>
        bool IsEditing;
        /// <summary>
        /// Set only while CheckAll_Click is adding or clearing selections, so that
        /// lbTemplates_SelectionChanged ignores the selection events this raises.
        /// </summary>
        bool IsAllChecked = false;
        SMSSettings sMSSettings;
        /// <summary>
        /// Full, unfiltered template list sorted by name, refreshed by LoadTemplates; ValidInput
        /// checks it for duplicate names, so LoadTemplates must have completed before a save is
        /// validated.
        /// </summary>
        List<ListTemplate> _existingTemplates;
        /// <summary>
        /// The single row whose details are shown in the form; it is cleared to null whenever the
        /// selection changes, and the edit path reads its Id and original name.
        /// </summary>
        ListTemplate selectedTemplate;
        /// <summary>
        /// Column header currently sorted by, together with the arrow adorner drawn on it; both are
        /// null until the first header click.
        /// </summary>
        GridViewColumnHeader listViewSortCol;
        SortAdorner listViewSortAdorner;

        /// <summary>
        /// Stores the view model as the DataContext, subscribes to its property changes, wires the
        /// custom input controls and the toolbar to their handlers, and sets their labels and
        /// title.
        /// </summary>
        public ManageTemplatesWindow(IManageTemplatesWindowViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = this._viewModel = viewModel;

            this._viewModel.PropertyChanged += ViewModel_PropertyChanged;

            ipcboTemplateTypeFilter.SelectionChanged += IpcboTemplateTypeFilter_SelectionChanged;
            ipcboTemplateTypeFilter.Label = "Type";
            ipcboCategoryFilter.SelectionChanged += IpcboCategoryFilter_SelectionChanged;
            ipcboCategoryFilter.Label = "Category";
            iptxtName.TextChanged += IptxtName_TextChanged;
            iptxtName.Label = "Name";
            ipcboTemplateType.SelectionChanged += IpcboTemplateType_SelectionChanged;
            ipcboTemplateType.Label = "Template Type";
            ipcboTemplateCategory.SelectionChanged += IpcboTemplateCategory_SelectionChanged;
            ipcboTemplateCategory.Label = "Template Category";

            this.toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
            this.toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            this.toolbar.WindowDragged += Toolbar_WindowDragged;
            this.toolbar.Title = "Manage Templates";
        }


        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to the message text re-evaluates whether Save is enabled; a new
            // MessageViewModel is passed on to the message input control; all other properties are
            // ignored.
            if (e.PropertyName == "MessageContent")
            {
                Validate();
                return;
            }
            else if (e.PropertyName != "MessageViewModel")
            {
                return;
            }

            iptxtMessage.ViewModelMessage = this._viewModel.MessageViewModel;
        }

        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            // DragMove lets the borderless window be moved by dragging the toolbar.
            DragMove();
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            // Failure to open the help page in the default browser is only logged, so the window
            // stays usable.
            try
            {
                Process.Start("https://alnelix.tools/tordenia?utm_source=alnelix-app&utm_medium=link&utm_campaign=help");
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "Toolbar_LinkButtonClicked", ex.ToString(), "", "Error trying to open the alnelix help URL.", this);
            }
        }

        private void IpcboTemplateCategory_SelectionChanged(object sender, EventArgs e)
        {
            // Clears the red border that ValidInput draws when no category is selected, then
            // re-evaluates Save.
            TemplateCategoryHighlight.BorderThickness = new System.Windows.Thickness(0);
            Validate();
        }

        private void IpcboTemplateType_SelectionChanged(object sender, EventArgs e)
        {
            // Clears the red border that ValidInput draws when no type is selected.
            TemplateTypeHighlight.BorderThickness = new System.Windows.Thickness(0);
            Validate();
        }

        private void IptxtName_TextChanged(object sender, EventArgs e)
        {
            // After a non-empty name is entered, the normal watermark replaces the error text
            // ValidInput may have shown, and the error border is removed.
            if (iptxtName.Text.Length > 0)
            {
                iptxtName.ShowWatermark("Template Name");
                TemplateNameHighlight.BorderThickness = new System.Windows.Thickness(0);
            }

            Validate();
        }

        private void IpcboCategoryFilter_SelectionChanged(object sender, EventArgs e)
        {
            // An index of -1 occurs, for example, after LoadList clears the filter items; loading
            // then would compare templates against a null category and show an empty list.
            if (ipcboCategoryFilter.SelectedIndex != -1)
            {
                this.LoadTemplates();
            }
        }

        private void IpcboTemplateTypeFilter_SelectionChanged(object sender, EventArgs e)
        {
            // Same guard as the category filter: only a real selection, "all" included, triggers a
            // reload.
            if (ipcboTemplateTypeFilter.SelectedIndex != -1)
            {
                this.LoadTemplates();
            }
        }

        /// <summary>
        /// Sets up the combo boxes first so that LoadList and the filters have values to work with.
        /// Index 0 of the type filter is the "all" sentinel.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ipcboTemplateType.Items.Add("sms");
            ipcboTemplateType.Items.Add("email");
            ipcboTemplateTypeFilter.Items.Add(AllTemplateTypes);
            ipcboTemplateTypeFilter.Items.Add("sms");
            ipcboTemplateTypeFilter.Items.Add("email");
            ipcboTemplateTypeFilter.SelectedIndex = 0;

            try
            {
                try
                {
                    // The SMS settings have to be fetched before anything else; if the call
                    // throws, the window closes without loading categories or templates.
                    sMSSettings = await WidgetApi.GetSMSSettings(WidgetMethods.INSTANCE.CurrentSessionID);
                }
                catch (Exception ex)
                {
                    Logger.Error("ManageTemplatesWindow", "Window_Loaded", ex.ToString(), "", "Error retrieving SMS Settings from talnoVik.", this);
                    CloseWindow();
                    return;
                }

                // Builds the category lists with "all" selected in the category filter; its
                // selection handler is what leads to LoadTemplates.
                LoadList(AllTemplateCategories);

                // Starts in browse mode with an empty, read-only form.
                MakeReadOnly();
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "Window_Loaded", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Fetches the categories synchronously through .Result, then fills two combos: the editor
        /// combo receives TemplateCategory objects sorted by DisplayText, and the filter combo
        /// receives "all" followed by the display strings in the order the API returned them. If
        /// the status is not OK, both combos keep their previous contents.
        /// </summary>
        private void LoadList(string selectedCategory)
        {
            var result = WidgetApi.GetTemplateCategories(WidgetMethods.INSTANCE.CurrentSessionID).Result;

            IList<TemplateCategory> listCategory = new List<TemplateCategory>();

            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                listCategory = result.Categories.OrderBy(x => x.DisplayText).ToList();

                // The editor combo holds whole TemplateCategory objects; code elsewhere matches
                // them by DisplayText and casts SelectedItem back to TemplateCategory.
                this.ipcboTemplateCategory.ItemsSource = listCategory;

                this.ipcboTemplateCategory.DisplayMemberPath = "DisplayText";

                // The filter items are cleared and rebuilt on every call, which removes the
                // current selection; selectedCategory is selected again afterwards.
                this.ipcboCategoryFilter.Items.Clear();
                this.ipcboCategoryFilter.Items.Add(AllTemplateCategories);

                foreach (TemplateCategory category in result.Categories)
                {
                    this.ipcboCategoryFilter.Items.Add(category.DisplayText);
                }

                // If selectedCategory is no longer among the items, for example a category that
                // was removed, the filter can be left without a selection, and the -1 guard in its
                // handler skips the reload.
                this.ipcboCategoryFilter.SelectedItem = selectedCategory;
            }
        }

        /// <summary>
        /// Switches to browse mode: it clears the name, message and both editor combos, disables
        /// the editor inputs, and re-enables the filters, Import and New. It does not change the
        /// update or delete buttons, so callers set those afterwards when a single template is
        /// selected.
        /// </summary>
        private void MakeReadOnly()
        {
            var bc = new BrushConverter();
            // Setting MessageContent also re-runs Validate through ViewModel_PropertyChanged when
            // the view model reports the change, which turns Save off for the empty form.
            _viewModel.MessageContent = "";

            iptxtName.Text = "";
            ipcboTemplateType.SelectedIndex = -1;
            ipcboTemplateCategory.SelectedIndex = -1;

            TemplateTypeHighlight.Visibility = Visibility.Hidden;
            ipcboTemplateType.IsEnabled = false;
            ipcboTemplateCategory.IsEnabled = false;
            ipcboCategoryFilter.IsEnabled = true;
            ipcboTemplateTypeFilter.IsEnabled = true;
            _viewModel.IsMessageContentEditable = false;
            iptxtName.IsEnabled = false;

            btnCancelEdit.IsEnabled = false;
            btnImport.IsEnabled = true;
            btnNewTemplate.IsEnabled = true;
        }

        /// <summary>
        /// Switches to edit mode. When newtemplate is true the name and message are cleared;
        /// otherwise the loaded values stay for editing. Bulk actions, import, the filters and
        /// single delete are disabled, so the list cannot change underneath the edit.
        /// </summary>
        private void MakeEditable(bool newtemplate)
        {
            var bc = new BrushConverter();

            TemplateTypeHighlight.Visibility = Visibility.Hidden;
            ipcboTemplateType.IsEnabled = true;
            ipcboTemplateCategory.IsEnabled = true;
            iptxtName.IsEnabled = true;

            if (newtemplate)
            {
                iptxtName.Text = "";
                _viewModel.MessageContent = "";
            }

            _viewModel.IsMessageContentEditable = true;
            btnExportTemplates.IsEnabled = false;
            btnDeleteTemplates.IsEnabled = false;
            btnImport.IsEnabled = false;
            ipcboCategoryFilter.IsEnabled = false;
            ipcboTemplateTypeFilter.IsEnabled = false;
            btnCancelEdit.IsEnabled = true;
            btnDeleteTemplate.IsEnabled = false;

            // This branch reads the IsNewTemplate field, which both click handlers set before
            // calling in: a new template disables Update, and an edit disables New.
            if (IsNewTemplate)
            {
                btnUpdateTemplate.IsEnabled = false;
            }
            else
            {
                btnNewTemplate.IsEnabled = false;
            }

            // Puts keyboard focus on the name box so the user can start typing straight away.
            var focused = iptxtName.Focus();
        }

        async private void lbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Ignores the burst of selection events raised while CheckAll_Click adds or clears
                // rows.
                if (IsAllChecked)
                {
                    return;
                }

                if (lvTemplates.SelectedItems.Count == 0)
                {
                    MakeReadOnly();
                    return;
                }

                // Resets every selection-dependent button and selectedTemplate first; the branches
                // below then re-enable only what fits the new selection count.
                btnUpdateTemplate.IsEnabled = false;
                btnDeleteTemplate.IsEnabled = false;

                selectedTemplate = null;

                btnExportTemplates.IsEnabled = false;
                btnDeleteTemplates.IsEnabled = false;

                if (this.lvTemplates.SelectedItems.Count == 0)
                {
                    MakeReadOnly();
                }
                else if (this.lvTemplates.SelectedItems.Count > 1 && !IsEditing)
                {
                    MakeReadOnly();
                    this.btnExportTemplates.IsEnabled = true;
                    this.btnDeleteTemplates.IsEnabled = true;
                }
                else if (this.lvTemplates.SelectedItems.Count == 1 && this.lvTemplates.SelectedItem != null && !IsEditing)
                {
                    MakeReadOnly();
                    this.btnUpdateTemplate.IsEnabled = true;
                    this.btnDeleteTemplate.IsEnabled = true;
                    selectedTemplate = (ListTemplate)this.lvTemplates.SelectedItem;

                    var result = await WidgetApi.GetTemplate(WidgetMethods.INSTANCE.CurrentSessionID, selectedTemplate.Id.ToString());

                    // If the fetch fails, the form goes back to empty read-only mode, although
                    // Update and Delete stay enabled for the selected row.
                    if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Logger.Error("ManageTemplatesWindow", "lbTemplates_SelectionChanged", result.StatusCode.ToString(), "", "", this);
                        MakeReadOnly();
                        return;
                    }

                    iptxtName.Text = selectedTemplate.Name;
                    btnExportTemplates.IsEnabled = true;
                    ipcboTemplateType.SelectedItem = selectedTemplate.TemplateType;

                    // The category combo holds TemplateCategory objects, so the row's category
                    // string is matched by DisplayText; if nothing matches, no category is
                    // selected.
                    foreach (TemplateCategory category in ipcboTemplateCategory.Items)
                    {
                        if (category.DisplayText == selectedTemplate.TemplateCategory)
                        {
                            ipcboTemplateCategory.SelectedItem = category;
                            break;
                        }
                    }

                    _viewModel.MessageContent = result.Template.Content;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "lbTemplates_SelectionChanged", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Opens the import dialog modally, then rebuilds the categories and the list, since an
        /// import can add both. The current filter selections are saved first because LoadList
        /// clears the category filter items.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string selectedCategory = (string)ipcboCategoryFilter.SelectedItem;
                string selectedTemplateTypeFilter = (string)ipcboTemplateTypeFilter.SelectedItem;

                var templateImportWindow = new Widget.MessageTemplates.TemplateImportWindow();

                templateImportWindow.WindowStartupLocation = WindowStartupLocation.Manual;

                // The dialog is placed manually: its left edge lines up with this window, and its
                // top is this window's bottom edge minus the dialog's ActualHeight.
                var windowHeight = this.Top + this.ActualHeight;

                templateImportWindow.Top = windowHeight - templateImportWindow.ActualHeight;
                templateImportWindow.Left = this.Left;

                templateImportWindow.Owner = this;

                // ApplyTheme and RemoveTheme surround the modal dialog and are called on this
                // window only.
                WidgetMethods.INSTANCE.ApplyTheme(this);

                var result = templateImportWindow.ShowDialog();

                WidgetMethods.INSTANCE.RemoveTheme(this);

                LoadList(selectedCategory);
                // Restores both filters after LoadList, then reloads explicitly so the list
                // reflects the imported templates.
                ipcboTemplateTypeFilter.SelectedItem = selectedTemplateTypeFilter;
                ipcboCategoryFilter.SelectedItem = selectedCategory;
                LoadTemplates();

                var close = this.Focus();
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnImport_Click", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Enters create mode; the template list is disabled so the selection cannot change
        /// mid-edit until a save or cancel re-enables it.
        /// </summary>
        private void btnNewTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsNewTemplate = true;
                IsEditing = false;
                lvTemplates.IsEnabled = false;
                this.MakeEditable(true);
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnNewTemplate_Click", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Unlike Validate, this runs at save time and marks the fields with errors: it sets a
        /// 2-pixel red border and watermark text. It checks every rule rather than stopping at the
        /// first failure. The message-length rule fails silently, with no highlight.
        /// </summary>
        public bool ValidInput()
        {
            bool result = true;

            if (MinMessageLength > _viewModel.MessageContent.Length)
            {
                result = false;
            }

            if (iptxtName.Text.Length < 1)
            {
                TemplateNameHighlight.BorderThickness = new System.Windows.Thickness(2);
                iptxtName.ShowWatermark("Nothing Entered");

                result = false;
            }


            if (IsNewTemplate)
            {
                // New names are compared case-insensitively against every existing template of any
                // type, so "Welcome" is rejected when "WELCOME" exists.
                if (_existingTemplates.Exists(x => x.Name.ToLower() == iptxtName.Text.ToLower()))
                {
                    TemplateNameHighlight.BorderThickness = new System.Windows.Thickness(2);
                    iptxtName.ShowWatermark("Cannot use this name when creating new template. Name already used.");
                    result = false;
                }
            }
            else if (IsEditing)
            {
                // When editing, a clash counts only if the other template has the same type and a
                // different exact name from the original. Example: while editing the sms template
                // "Welcome", entering "WELCOME" passes because the only match is the original,
                // while entering "reminder" fails if an sms template "Reminder" exists.
                if (_existingTemplates.Exists(x => x.Name.ToLower() == iptxtName.Text.ToLower() && x.Name != selectedTemplate.Name && x.TemplateType == selectedTemplate.TemplateType))
                {
                    iptxtName.ShowWatermark("Cannot use this name when saving template. Name already used.");
                    TemplateNameHighlight.BorderThickness = new System.Windows.Thickness(2);
                    result = false;
                }
            }

            // The category is not checked here; Validate already keeps Save disabled until a
            // category is chosen.
            if (ipcboTemplateType.SelectedIndex < 0)
            {
                TemplateTypeHighlight.BorderThickness = new System.Windows.Thickness(2);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves through the create or update API depending on the mode flags. If neither flag is
        /// set, nothing is sent. The finally block clears the status text and removes the theme on
        /// every path, including a failed validation.
        /// </summary>
        async private void btnSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WidgetMethods.INSTANCE.ApplyTheme(this);

                this.tbStatusText.Text = "Saving...";

                if (!ValidInput())
                {
                    return;
                }

                // SelectedItem is a TemplateCategory object, so its DisplayText is what gets sent
                // as the category name.
                TemplateCategory category = (TemplateCategory)ipcboTemplateCategory.SelectedItem;

                if (IsNewTemplate)
                {
                    var result = await WidgetApi.CreateMessageTemplate(WidgetMethods.INSTANCE.CurrentSessionID, iptxtName.Text, _viewModel.MessageContent, (string)ipcboTemplateType.SelectedValue, (string)category.DisplayText);

                    // An Unauthorized response closes the window, because every other call made
                    // with that session would fail as well.
                    if (result.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        Logger.Error("ManageTemplatesWindow", "btnSaveTemplate_Click", "Unauthorized", "", "", this);
                        CloseWindow();
                        return;
                    }

                    // On success the list is reloaded and the form goes back to browse mode with
                    // both flags cleared. Any other status is only logged, which keeps the user's
                    // input in place for another try.
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        WidgetMessageBox.Show("Template saved.", this, DisplayMessageType.Information);
                        this.LoadTemplates();
                        MakeReadOnly();
                        IsEditing = false;
                        IsNewTemplate = false;
                        lvTemplates.IsEnabled = true;
                    }
                    else
                    {
                        Logger.Error("ManageTemplatesWindow", "btnSaveTemplate_Click", result.StatusCode.ToString(), "", "", this);
                    }
                }
                else
                {
                    if (IsEditing)
                    {
                        // The edit path needs selectedTemplate, which lbTemplates_SelectionChanged
                        // set when exactly one row was loaded.
                        var id = selectedTemplate.Id;

                        var result = await WidgetApi.UpdateMessageTemplate(WidgetMethods.INSTANCE.CurrentSessionID, iptxtName.Text, _viewModel.MessageContent, (string)ipcboTemplateType.SelectedValue, id, (string)category.DisplayText);

                        if (result.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            WidgetMessageBox.Show("Template saved.", this, DisplayMessageType.Information);
                            this.LoadTemplates();
                            MakeReadOnly();
                            IsEditing = false;
                            IsNewTemplate = false;
                            lvTemplates.IsEnabled = true;
                        }
                        else
                        {
                            Logger.Error("ManageTemplatesWindow", "btnSaveTemplate_Click", result.StatusCode.ToString(), "", "", this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnSaveTemplate_Click", ex.ToString(), "", "Error creating message", this);
            }
            finally
            {
                this.tbStatusText.Text = "";
                WidgetMethods.INSTANCE.RemoveTheme(this);
            }
        }

        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Fetches all templates, keeps the full sorted list in _existingTemplates, and shows only
        /// those matching both filters, sorted by name. Any failure closes the window. It is async
        /// void, so callers carry on before the list is refreshed.
        /// </summary>
        async private void LoadTemplates()
        {
            GetTemplatesResponse result;

            try
            {
                result = await WidgetApi.GetTemplates(WidgetMethods.INSTANCE.CurrentSessionID);

                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Logger.Error("ManageTemplatesWindow", "LoadTemplates", result.StatusCode.ToString(), "", "", this);

                    CloseWindow();

                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "LoadTemplates", ex.ToString(), "", "", this);

                CloseWindow();

                return;
            }

            _existingTemplates = result.ListTemplates.OrderBy(x => x.Name).ToList();

            string typeFilter = (string)ipcboTemplateTypeFilter.SelectedItem;
            string categoryFilter = (string)ipcboCategoryFilter.SelectedItem;

            IEnumerable<ListTemplate> templateFilter = result.ListTemplates;

            // Each filter is applied only when it is not the "all" sentinel. Example: type "sms"
            // with category "all" shows every sms template in any category.
            if (typeFilter != AllTemplateTypes)
            {
                templateFilter = templateFilter.Where(x => x.TemplateType == typeFilter);
            }

            if (categoryFilter != AllTemplateCategories)
            {
                templateFilter = templateFilter.Where(x => x.TemplateCategory == categoryFilter);
            }

            this.lvTemplates.ItemsSource = templateFilter.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// When checked, it clears the form and adds every row of the current filtered list to the
        /// selection, then enables the bulk buttons. When unchecked, it disables them and clears
        /// the selection. IsAllChecked stops the per-row selection handler from running during
        /// this.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsAllChecked = true;

                if (CheckAll.IsChecked.GetValueOrDefault())
                {
                    this.MakeReadOnly();

                    // ItemsSource is the List<ListTemplate> set by LoadTemplates, so each element
                    // can be cast to ListTemplate.
                    foreach (ListTemplate template in this.lvTemplates.ItemsSource)
                    {
                        var selected = this.lvTemplates.SelectedItems.Add(template);
                    }

                    btnExportTemplates.IsEnabled = true;
                    btnDeleteTemplates.IsEnabled = true;
                }
                else
                {
                    btnExportTemplates.IsEnabled = false;
                    btnDeleteTemplates.IsEnabled = false;
                    this.lvTemplates.SelectedItems.Clear();
                }

                IsAllChecked = false;
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "CheckAll_Click", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Leaves edit mode without saving. The form is cleared, not restored, so the user has to
        /// reselect the row to see its contents again.
        /// </summary>
        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MakeReadOnly();
                lvTemplates.IsEnabled = true;
                IsEditing = false;
                WidgetMethods.INSTANCE.RemoveTheme(this);
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnCancelEdit_Click", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Enters edit mode for the loaded template and keeps its fields. The list is disabled so
        /// selectedTemplate cannot change before the save.
        /// </summary>
        private void btnUpdateTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsNewTemplate = false;
                IsEditing = true;
                lvTemplates.IsEnabled = false;
                MakeEditable(false);
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnUpdateTemplate_Click", ex.ToString(), "", "", this);
            }
        }

        private void btnDownloadImportTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                downloadImportTemplate();
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnDownloadImportTemplate_Click", ex.ToString(), "", "", this);
            }
        }

        
        async private void btnDeleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing while editing or when no row is selected.
                if (this.lvTemplates.SelectedItem == null || IsEditing)
                {
                    //do nothing
                }
                else
                {
                    ListTemplate templateToDelete = (ListTemplate)this.lvTemplates.SelectedItem;

                    var yesNoWindow = new yesNoWindow(this);

                    yesNoWindow.AreYouSureTextblock.Text = "Are you sure you want to Delete this template?";
                    yesNoWindow.Owner = this;

                    // Turning off IsDefault on Yes means pressing Enter does not confirm the
                    // delete.
                    yesNoWindow.Yes_Button.IsDefault = false;

                    var result = yesNoWindow.ShowDialog();

                    // ShowDialog returns a nullable bool; only an explicit true goes ahead.
                    if (!(result == null) && result == true)
                    {
                        var deleteResult = await WidgetApi.DeleteTemplate(WidgetMethods.INSTANCE.CurrentSessionID, templateToDelete.Id);

                        // A failed delete is logged and the list is left as it is.
                        if (deleteResult.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            Logger.Error("ManageTemplatesWindow", "btnDeleteTemplate_Click", deleteResult.StatusCode.ToString(), "", "", this);
                            return;
                        }

                        try
                        {
                            this.LoadTemplates();

                            WidgetMessageBox.Show("Template Deleted", this, DisplayMessageType.Information);

                            MakeReadOnly();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("ManageTemplatesWindow", "btnDeleteTemplate_Click", ex.ToString(), "", "", this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnDeleteTemplate_Click", ex.ToString(), "", "", this);
            }

        }

        /// <summary>
        /// Sorts the list by the property name held in the clicked header's Tag. Clicking the same
        /// header while it is ascending switches to descending; any other click sorts ascending.
        /// Only one sort description is ever active, and its arrow adorner sits on the sorted
        /// header.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader column = sender as GridViewColumnHeader;
                string sortBy = column.Tag.ToString();

                // Removes the previous arrow and sort before a new one is added, so two headers
                // never show an arrow at once.
                if (listViewSortCol != null)
                {
                    AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                    this.lvTemplates.Items.SortDescriptions.Clear();
                }

                ListSortDirection newDir = ListSortDirection.Ascending;

                if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                {
                    newDir = ListSortDirection.Descending;
                }

                listViewSortCol = column;
                listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);

                AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
                this.lvTemplates.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "GridViewColumnHeader_Click", ex.ToString(), "", "", this);
            }
        }
        
        /// <summary>
        /// After one confirmation it deletes the selected templates one at a time, awaiting each
        /// call, and shows a progress popup with a running count. The list is reloaded once all the
        /// calls are done.
        /// </summary>
        async private void btnDeleteTemplates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var yesNoWindow = new yesNoWindow(this);

                yesNoWindow.AreYouSureTextblock.Text = "Are you sure you want to Delete these templates?";
                yesNoWindow.Owner = this;

                yesNoWindow.Yes_Button.IsDefault = false;

                var result = yesNoWindow.ShowDialog();

                if (result != null && result == true)
                {
                    WidgetMethods.INSTANCE.ApplyTheme(this);
                    this.progressPopup.IsOpen = true;
                    this.progressPopup.StaysOpen = true;
                    this.progressPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;

                    // Count starts at 1 and is post-incremented for each row, so with three rows
                    // the captions read 1, 2 and 3 of 3, Count ends at 4, and the message shows 4
                    // - 1 = 3.
                    int Count = 1;

                    foreach (ListTemplate templateToDelete in this.lvTemplates.SelectedItems)
                    {
                        string Caption = $"Deleting templates: {Count++} of {this.lvTemplates.SelectedItems.Count}";
                        this.txtProgressMessage.Text = Caption;

                        var deleteResult = await WidgetApi.DeleteTemplate(WidgetMethods.INSTANCE.CurrentSessionID, templateToDelete.Id);
                    }

                    this.LoadTemplates();
                    this.progressPopup.IsOpen = false;
                    WidgetMethods.INSTANCE.RemoveTheme(this);

                    WidgetMessageBox.Show($"{Count - 1} Templates Deleted", this, DisplayMessageType.Information);
                }
            }
            catch (Exception ex)
            {
                // Removes the theme on failure as well, so the window is not left themed after an
                // error.
                WidgetMethods.INSTANCE.RemoveTheme(this);
                Logger.Error("ManageTemplatesWindow", "btnDeleteTemplates_Click", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Writes the selected templates to a CSV file with a four-column header and one row per
        /// template, each field quoted. Content is fetched per template because list rows do not
        /// carry it.
        /// </summary>
        async private void btnExportTemplates_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                var saveDialog = new Microsoft.Win32.SaveFileDialog();

                saveDialog.FileName = "Templates"; // Default file name
                var result = saveDialog.ShowDialog(this);

                if (result != null && (bool)result == true)
                {
                    using (var sw = new StreamWriter(saveDialog.FileName))
                    {
                        var header = "S_Name" + "," +
                            "S_Type" + "," +
                            "TEMPLATE_CATEGORY" + "," + 
                            "TEMPLATE_TEXT";

                        sw.WriteLine(header);
                        // Flushing after the header and after each row writes each line to the
                        // file straight away instead of buffering it until the writer is disposed.
                        sw.Flush();

                        int templatesExported = 0;

                        foreach (ListTemplate selectedTemplate in this.lvTemplates.SelectedItems)
                        {
                            GetTemplateResponse template = await WidgetApi.GetTemplate(WidgetMethods.INSTANCE.CurrentSessionID, selectedTemplate.Id.ToString());

                            // Name, type and content come from the fetched template, and the
                            // category comes from the list row.
                            string templateString = $"{CsvField(template.Template.Name)}," +
                                $"{CsvField(template.Template.TemplateType)}," +
                                $"{CsvField(selectedTemplate.TemplateCategory)}," +
                                $"{CsvField(template.Template.Content)}";


                            sw.WriteLine(templateString);
                            sw.Flush();

                            templatesExported += 1;
                        }

                        string Message = $"{templatesExported} templates exported";

                        WidgetMessageBox.Show(Message, this, DisplayMessageType.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "btnExportTemplates_Click", ex.ToString(), "", "Error Exporting Templates", this);
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any quotes inside it, so commas, quotes and
        /// line breaks stay within one CSV field. Example: He said "hi" becomes "He said ""hi""".
        /// Null yields an empty quoted field, "".
        /// </summary>
        private static string CsvField(object value)
        {
            return $"\"{value?.ToString().Replace("\"", "\"\"")}\"";
        }

        /// <summary>
        /// Live check that drives the Save button and sets no error markers: the name must not be
        /// empty, the content must have at least MinMessageLength characters, and both a type and a
        /// category must be selected. Example: content "Hi!" keeps Save disabled.
        /// </summary>
        private void Validate()
        {
            _viewModel.IsSaveEnabled = iptxtName.Text.Length > 0
                && _viewModel.MessageContent.Length >= MinMessageLength
                && ipcboTemplateType.SelectedIndex > -1
                && ipcboTemplateCategory.SelectedIndex > -1;
        }

        private void toolbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is pressed, so the check allows only a
                // left press to start a drag.
                if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ManageTemplatesWindow", "toolbar_MouseDown", ex.ToString(), "", "", this);
            }
        }

        /// <summary>
        /// Draws a small filled black triangle on a column header to show the sort direction: it
        /// points up for ascending and down for descending. Each geometry is 7 units wide and 4
        /// tall.
        /// </summary>
        public class SortAdorner : Adorner
        {
            private static Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
            private static Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

            public ListSortDirection Direction { get; private set; }

            public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
            {
                this.Direction = dir;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // Headers narrower than 20 units get no arrow, which keeps it from covering the
                // header text.
                if (AdornedElement.RenderSize.Width < 20)
                {
                    return;
                }

                // Places the arrow 15 units in from the right edge and centres it vertically.
                // Example: a 100 by 25 header moves it to (85, 10).
                TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
                drawingContext.PushTransform(transform);

                Geometry geometry = ascGeometry;

                if (this.Direction == ListSortDirection.Descending)
                {
                    geometry = descGeometry;
                }

                drawingContext.DrawGeometry(Brushes.Black, null, geometry);
                drawingContext.Pop();
            }
        }
    }
}
