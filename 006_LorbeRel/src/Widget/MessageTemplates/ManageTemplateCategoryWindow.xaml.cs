/*
 * Lets the user keep a list of template categories: add, rename and delete their own, and import
 * names from a global list of categories. Each action goes through ApplicationManager, and after a
 * change the local list is reloaded so that the list view and the lower-case name cache stay in
 * step. A form flag and the selected item are saved when an edit starts and read when Save is
 * clicked. The window also draws a sort arrow in column headers and saves its position after the
 * toolbar is dragged.
 */
using TordeNia.Common;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessageDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TordeNia.Widget.MessageTemplates
{
    public partial class ManageTemplateCategoryWindow : Window
    {
        //------------------------------------------------------------------
        private List<TemplateCategory> templateCategories = new List<TemplateCategory>();
        /// <summary>
        /// Lower-case copies of every loaded category name, rebuilt by LoadList. Save and import
        /// check it so duplicate names are caught whatever their case.
        /// </summary>
        private List<String> categoryNames = new List<String>();

        /// <summary>
        /// Set by the New and Update buttons; Save reads it to choose between creating a category
        /// and renaming one.
        /// </summary>
        private bool IsNewTemplateCategory = false;
        /// <summary>
        /// The category picked when Update was clicked; Save uses its id only when
        /// IsNewTemplateCategory is false.
        /// </summary>
        private TemplateCategory updateTemplateCategory;

        /// <summary>
        /// Passed as the category type to both the save and update calls.
        /// </summary>
        private String CATEGORY_TYPE = "Template";

        //------------------------------------------------------------------
        public ManageTemplateCategoryWindow()
        {
            // InitializeComponent must run first, because it creates the named controls that the
            // calls below use.
            InitializeComponent();
            LoadList();
            // LoadImportList is async void, so the constructor returns once its request starts and
            // the global list fills in later.
            LoadImportList();
            MakeReadOnly();
            this.iptxtCategoryName.TextChanged += IptxtCategoryName_TextChanged;
        }

        //------------------------------------------------------------------
        private void IptxtCategoryName_TextChanged(object sender, EventArgs e)
        {
        }

        //------------------------------------------------------------------
        private void LoadList()
        {
            //load list of template categories
            var response = ApplicationManager.GetInstance().GetTemplateCategories();
            // If the request fails, the earlier list is kept, which on first load is the empty
            // list from the field initializer.
            if (response.ResponseStatus == ResponseStatus.SUCCESS)
                templateCategories = response.Categories;

            lvTemplateCategories.ItemsSource = templateCategories;

            //Clear the category names list
            categoryNames.Clear();
            //Populate the category names list
            foreach (TemplateCategory category in templateCategories)
            {
                // Names are stored in lower case; "Sales" and "sales" count as the same name in
                // later checks.
                categoryNames.Add(category.name.ToLower());
            }
        }

        //------------------------------------------------------------------
        private async void LoadImportList()
        {
            //load list of global template categories
            var response = await ApplicationManager.GetInstance().GetGlobalTemplateCategories();
            // On failure the global list view keeps whatever it showed before.
            if (response.ResponseStatus == ResponseStatus.SUCCESS)
                lvGlobalCategories.ItemsSource = response.Categories;
        }

        //------------------------------------------------------------------
        private void DragWindow()
        {
            //move the window by dragging the window's header
            this.DragMove();
            // DragMove returns only after the mouse button is released, so these values are the
            // window's final position after the drag.
            Properties.Settings.Default.WindowLeft = this.Left;
            Properties.Settings.Default.WindowTop = this.Top;
            Properties.Settings.Default.Save();
        }

        //------------------------------------------------------------------
        private void MakeEditable(bool newTemplateCategory)
        {
            if (newTemplateCategory)
            {
                // A new category starts with an empty name box; a rename keeps the name already
                // shown for the selected item.
                iptxtCategoryName.Text = "";
            }
            else
            {
                btnNewTemplateCategory.IsEnabled = false;
            }
            // Both paths end by unlocking the name box and enabling the edit buttons.
            iptxtCategoryName.ReadOnly = false;

            btnCancelEdit.IsEnabled = true;

            btnSaveTemplateCategory.IsEnabled = true;
            btnNewTemplateCategory.IsEnabled = true;

            btnUpdateTemplateCategory.IsEnabled = true;
            btnDeleteTemplateCategory.IsEnabled = true;
        }

        //------------------------------------------------------------------
        private void MakeReadOnly()
        {
            // The delete button is left as it is here; lvTemplateCategories_SelectionChanged sets
            // it from the selected item.
            btnNewTemplateCategory.IsEnabled = true;
            btnUpdateTemplateCategory.IsEnabled = true;
            btnSaveTemplateCategory.IsEnabled = false;
            btnCancelEdit.IsEnabled = false;

            // The name box stays read-only until New or Update unlocks it.
            iptxtCategoryName.ReadOnly = true;
        }

        //------------------------------------------------------------------
        private void btnNewTemplateCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is disabled while editing, so the selection cannot change under a
                // pending save.
                IsNewTemplateCategory = true;
                lvTemplateCategories.IsEnabled = false;
                MakeEditable(IsNewTemplateCategory);
                iptxtCategoryName.Focus();
            }
            catch (Exception ex)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnAddTemplateCategory_Click]", ex.ToString(), "", "Error occurred while executing new templateCategory action", this);
            }
        }

        //------------------------------------------------------------------
        private void btnUpdateTemplateCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection there is nothing to rename, so the click does nothing.
                if (lvTemplateCategories.SelectedIndex == -1)
                {
                    return;
                }

                // The item is saved now because Save runs later, and by then the list is disabled
                // and no longer gives the selection.
                updateTemplateCategory = (TemplateCategory)lvTemplateCategories.SelectedItem;
                IsNewTemplateCategory = false;
                lvTemplateCategories.IsEnabled = false;
                MakeEditable(IsNewTemplateCategory);
                iptxtCategoryName.Focus();

            }
            catch (Exception ex2)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnUpdateTemplateCategory_Click]", ex2.ToString(), "", "Error occurred while executing edit templateCategory action", this);
            }
        }

        //------------------------------------------------------------------
        private async void btnDeleteTemplateCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when exactly one category is selected; with none or several selected,
                // the click does nothing.
                if (lvTemplateCategories.SelectedItems.Count == 1)
                {
                    TemplateCategory templateCategory = (TemplateCategory)lvTemplateCategories.SelectedItem;
                    iptxtCategoryName.Text = templateCategory.name;

                    // A category with a positive globalId is only reported to the user and left in
                    // place. Zero and negative ids take the unshare path below.
                    if (templateCategory.globalId > 0)
                    {
                        ///the template category is available for reference online and cannot be deleted here
                        InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnDeleteTemplateCategory_Click]", "", "", "Template categories that are available online cannot be deleted", this);
                    }
                    else
                    {
                        // The server call takes the id as a string; on success the list is
                        // reloaded so the deleted row and its cached name go away.
                        Response response = await ApplicationManager.GetInstance().UnShareTemplateCategory(templateCategory.id.ToString());
                        if (response.ResponseStatus == ResponseStatus.SUCCESS)
                        {
                            MessageBoxes.ShowMessage("Template category deleted successfully", this, DisplayMessageType.INFORM);
                            //re-load the list to refresh 
                            this.LoadList();
                        }
                        else
                        {
                            // On failure the list is not reloaded, and the category stays visible.
                            MessageBoxes.ShowMessage("Failed to delete the template category. Please try again later or contact TordeNia Support for more options", this, DisplayMessageType.ERROR);
                        }
                    }

                }
            }
            catch (Exception)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnDeleteTemplateCategory_Click]", "", "", "Error occurred while executing delete templateCategory action", this);
            }
        }

        //------------------------------------------------------------------
        private async void btnSaveTemplateCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Names shorter than three characters are refused; for example "ab" (length 2)
                // stops here, and "abc" goes on.
                if (this.iptxtCategoryName.Text.Length < 3)
                {
                    InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnSaveTemplateCategory_Click]", "", "", "Please choose a name that is at least three characters", this);
                    return;
                }

                // The check ignores case against every loaded name. That includes the category
                // being renamed, so saving a rename with its current name, in any case, is refused
                // as taken.
                if (categoryNames.Contains(this.iptxtCategoryName.Text.ToLower()))
                {
                    MessageBoxes.ShowMessage("The category name you have chosen is already taken.\nPlease choose a different name", this, DisplayMessageType.WARN);
                    return;
                }

                // IsNewTemplateCategory chooses the call: create with the typed name, or rename
                // the category saved by the Update click.
                ResponseTemplateCategory result = null;
                if (IsNewTemplateCategory)
                {
                    result = await ApplicationManager.GetInstance().SaveTemplateCategory(iptxtCategoryName.Text, CATEGORY_TYPE);
                }
                else
                {
                    result = await ApplicationManager.GetInstance().UpdateTemplateCategory(iptxtCategoryName.Text, updateTemplateCategory.id.ToString(), CATEGORY_TYPE);
                }

                // A WARN status is reported to the user as success, the same as SUCCESS.
                if (result.ResponseStatus == ResponseStatus.SUCCESS || result.ResponseStatus == ResponseStatus.WARN)
                {
                    MessageBoxes.ShowMessage("Template Category Updated Successfully", this, DisplayMessageType.INFORM);
                }
                else if (result.ResponseMessage.ToLower().Contains("unavailable"))
                {
                    // A failure whose message contains "unavailable", in any case, gets its own
                    // explanation; every other failure falls through to the general message.
                    InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnSaveTemplateCategory_Click] : category name unavailable", "", "", "A category with the name you have chosen exists on the internet and is no longer available for use.\nPlease choose a different name", this);
                }
                else
                {
                    InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnSaveTemplateCategory_Click] : save failed", "", "", "Template Category update failed. Please try again later or contact TordeNia Support for more options", this);
                }

                //refresh list
                LoadList();

                // Whatever the result, the list is reloaded and the form goes back to read-only.
                // On a failed save the typed name is replaced by the selected item's name.
                btnCancelEdit_Click(null, null);
            }
            catch (Exception ex2)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnSaveTemplateCategory_Click]", ex2.ToString(), "", "Error occurred while executing save templateCategory action", this);
            }
        }

        //------------------------------------------------------------------
        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Locks the form again and re-enables the list that New or Update disabled.
                MakeReadOnly();
                lvTemplateCategories.IsEnabled = true;
                // Called directly with null arguments. The handler reads only
                // lvTemplateCategories, so this restores the selected name in the box and sets the
                // delete and update buttons again.
                lvTemplateCategories_SelectionChanged(null, null);
            }
            catch (Exception ex2)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnCancelEdit_Click]", ex2.ToString(), "", "Error occurred while executing cancel edit templateCategory action", this);
            }
        }

        //------------------------------------------------------------------
        private void lvTemplateCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the selected category's name and sets which actions it allows; with nothing
            // selected, both update and delete are disabled.
            if (lvTemplateCategories.SelectedIndex != -1)
            {
                TemplateCategory templateCategory = (TemplateCategory)lvTemplateCategories.SelectedItem;
                iptxtCategoryName.Text = templateCategory.name;
                // Only categories with globalId equal to zero can be deleted from the button,
                // which matches the rule in the delete handler.
                if (templateCategory.globalId == 0)
                {
                    this.btnDeleteTemplateCategory.IsEnabled = true;
                }
                else
                {
                    this.btnDeleteTemplateCategory.IsEnabled = false;
                }
                btnUpdateTemplateCategory.IsEnabled = true;
            }
            else
            {
                btnDeleteTemplateCategory.IsEnabled = false;
                btnUpdateTemplateCategory.IsEnabled = false;
            }
        }

        //------------------------------------------------------------------
        private void cboCategoryType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        //------------------------------------------------------------------
        private void btnRefreshImportList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoadImportList is async void; this try only covers the part that runs before its
                // first await.
                LoadImportList();
            }
            catch (Exception ex)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnRefreshImportList_Click]", ex.ToString(), "", "Error occurred while executing refresh import list action", this);
            }
        }

        //------------------------------------------------------------------
        private async void btnImportCategories_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing unless at least one global category is selected.
                if (lvGlobalCategories.SelectedItems.Count > 0)
                {
                    //Store the unavailable templates so we can inform the user
                    StringBuilder unvailableTemplates = new StringBuilder();
                    // Each selected category is saved in turn, one await at a time, and every one
                    // that is skipped or fails is added to the list in the report.
                    foreach (TemplateCategory category in lvGlobalCategories.SelectedItems)
                    {
                        // Names already present, in any case, are skipped and listed with no
                        // prefix.
                        if (categoryNames.Contains(category.name.ToLower()) == false)
                        {
                            // An import saves only the global category's name with CATEGORY_TYPE,
                            // so it creates a new local category under that name.
                            ResponseTemplateCategory response = await ApplicationManager.GetInstance().SaveTemplateCategory(category.name, CATEGORY_TYPE);
                            if (response.ResponseStatus == ResponseStatus.SUCCESS)
                            {
                                //Add the name to the list so we make sure we don't end up with a duplicate category name
                                categoryNames.Add(category.name.ToLower());
                            }
                            else if (response.ResponseMessage.ToLower().Contains("unavailable"))
                            {
                                // Names refused as "unavailable" are listed with no prefix, the
                                // same as names already present.
                                unvailableTemplates.Append("\n" + category.name);
                            }
                            else
                            {
                                // Other failures are marked with "Import failed:" so the user can
                                // tell them apart from name clashes.
                                unvailableTemplates.Append("\nImport failed: " + category.name);
                            }
                        }
                        else
                        {
                            // For example, if "Sales" already exists and "Promo" fails for some
                            // other reason, the builder holds "\nSales\nImport failed: Promo".
                            unvailableTemplates.Append("\n" + category.name);
                        }
                    }
                    // An empty builder means every selected category was imported.
                    if (unvailableTemplates.Length > 0)
                    {
                        // The newline at the start is trimmed, so in the example above the report
                        // begins directly with "Sales".
                        String names = unvailableTemplates.ToString().Trim("\n".ToCharArray());
                        String msg = String.Format("The following categories could not be imported:{0}{1}", Environment.NewLine, names);
                        InputManager.RecordExceptionLog("TordeNia", msg, "", "", "We Reject that", this);
                    }
                    else
                    {
                        //We managed to import all the selected categories without any issues
                        MessageBoxes.ShowMessage("Templates have successfully been imported", this, DisplayMessageType.INFORM);
                    }

                    // Reloaded after every import attempt, even a partial one, so new categories
                    // appear and categoryNames is rebuilt from the server.
                    LoadList();
                }
            }
            catch (Exception ex2)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[btnImportCategories_Click]", ex2.ToString(), "", "Error occurred while executing import categories action", this);
            }
        }


        //------------------------------------------------------------------
        private void lvGlobalCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Import is enabled only while at least one global category is selected.
            if (lvGlobalCategories.SelectedItems.Count > 0)
            {
                btnImportCategories.IsEnabled = true;
            }
            else
            {
                btnImportCategories.IsEnabled = false;
            }
        }

        //------------------------------------------------------------------
        //------------------------------------------------------------------
        //------------------------------------------------------------------
        public class SortAdorner : Adorner
        {
            /// <summary>
            /// Two filled triangles seven units wide and four units tall: ascending points up,
            /// descending points down.
            /// </summary>
            private static Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
            private static Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

            /// <summary>
            /// Read by GridViewColumnHeader_Click to decide whether a second click on the same
            /// column flips the order.
            /// </summary>
            public ListSortDirection Direction { get; private set; }

            public SortAdorner(UIElement element, ListSortDirection dir)
                : base(element)
            {
                this.Direction = dir;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // Headers narrower than 20 units get no arrow.
                if (AdornedElement.RenderSize.Width < 20)
                    return;

                // Puts the arrow near the right edge, centred vertically; for a header 100 by 25
                // the offset is (92, 10), so the triangle fills x 92 to 99 and y 10 to 14.
                TranslateTransform transform = new TranslateTransform(
                    AdornedElement.RenderSize.Width - 8,
                    (AdornedElement.RenderSize.Height - 5) / 2);
                // The transform applies only to the geometry drawn next and is removed by the Pop
                // below, so the two calls must stay paired.
                drawingContext.PushTransform(transform);

                Geometry geometry = ascGeometry;
                // Any direction other than Descending draws the ascending arrow.
                if (this.Direction == ListSortDirection.Descending)
                    geometry = descGeometry;
                // Black fill and no outline pen.
                drawingContext.DrawGeometry(Brushes.Black, null, geometry);

                drawingContext.Pop();
            }
        }

        /// <summary>
        /// The header now sorted and its arrow; both stay null until the first header click.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;

        //------------------------------------------------------------------
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header's Tag gives the property path used for sorting, so every sortable header
            // needs a Tag.
            var column = (sender as GridViewColumnHeader);
            string sortBy = column.Tag.ToString();
            if (listViewSortCol != null)
            {
                // Only one column is sorted at a time: the old arrow and the old sort are removed
                // before the new ones are added.
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                lvTemplateCategories.Items.SortDescriptions.Clear();
            }

            // Starts ascending. A repeat click on the same column while it is ascending switches
            // to descending; any other click, including a third click on the same column, goes
            // back to ascending.
            ListSortDirection newDir = ListSortDirection.Ascending;
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            // Sorting is done by the list view's items view on the bound property, which leaves
            // the templateCategories list untouched.
            lvTemplateCategories.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }

        //------------------------------------------------------------------
        private void Window_Initialized(object sender, EventArgs e)
        {
            // The window's close, help and drag actions are driven by events from the custom
            // toolbar, so these handlers are connected when the window initializes.
            toolbar.WindowDragged += Toolbar_WindowDragged;
            toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
        }

        //------------------------------------------------------------------
        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            // Closes the window directly, with no check for an edit still in progress.
            this.Close();
        }

        //------------------------------------------------------------------
        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            // Opens the online help document with Process.Start; if that throws, the error is
            // logged and the window stays as it was.
            try
            {
                // and navigate to web site...
                System.Diagnostics.Process.Start("http://www.templatehelp.example/docs/manage_templateCategory.pdf");
            }
            catch (Exception ex)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[Toolbar_LinkButtonClicked]", ex.ToString(), "", "Error occurred while opening the help document", this);
            }
        }

        //------------------------------------------------------------------
        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            try
            {
                // Any exception from the drag or from saving the settings is caught here and
                // logged.
                DragWindow();
            }
            catch (Exception ex)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[DragWindow]", ex.ToString(), "", "Error occurred while moving the window", this);
            }
        }

        //------------------------------------------------------------------
        private void toolbar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only a left button press starts a drag; other buttons are ignored.
                if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                {
                    if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    {
                        // This drag does not save the window position; only drags raised as
                        // toolbar WindowDragged events go through DragWindow, which stores it.
                        this.DragMove();
                    }
                }
            }
            catch (Exception ex)
            {
                InputManager.RecordExceptionLog("TordeNia", "[TordeNia].[Widget].[MessageTemplates].[ManageTemplateCategoryWindow].[DragWindow]", ex.ToString(), "", "Error occurred while dragging the toolbar", this);
            }
        }
    }
}
