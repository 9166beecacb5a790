/*
 * A WPF message-composing window. Its two template combo boxes are filled from the view model's
 * lists. Picking a category narrows the templates, and picking a template fetches its text through
 * the view model's RequestApi and puts it in the message box. Attachments can be pulled from the
 * Emis or Tpp records system through a picker dialog. The constructor subscribes to the view
 * model's refresh event and Window_Closed unsubscribes. Loaded and Closing both empty the work
 * folder, and they register and unregister the window with the view model.
 */
using TordeNia.ClinicalSystems.Emis;
using TordeNia.Common;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.TargetSystems;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Serves as the DataContext and supplies the template lists, RequestApi, patient number
        /// and attachment store.
        /// </summary>
        private readonly IMessageWindowViewModel _viewModel;
        /// <summary>
        /// Each call yields a new picker dialog, and each one is closed after use.
        /// </summary>
        private readonly Func<ClinicalSystemAttachmentWindow> _clinicalSystemAttachmentWindowFactory;
        /// <summary>
        /// Holds the last successful Tpp attachment fetch. It stays null until then, and only the
        /// Tpp path reads it.
        /// </summary>
        private List<Attachment> _attachments;
        /// <summary>
        /// Starts at construction time. Because _attachments is still null, the first Tpp request
        /// fetches even within five minutes.
        /// </summary>
        private DateTime lastTPPAccess = DateTime.Now;
        /// <summary>
        /// Every file directly in this folder is deleted when the window loads and again when it
        /// closes.
        /// </summary>
        private readonly string _workFolder;
        
        /// <summary>
        /// DataContext is set before InitializeComponent, so XAML bindings see the view model from
        /// the start.
        /// </summary>
        public MessageWindow(
            IMessageWindowViewModel viewModel,
            IDirectoryLocationProvider directoryLocationProvider,
            Func<ClinicalSystemAttachmentWindow> clinicalSystemAttachmentWindowFactory)
        {
            _workFolder = directoryLocationProvider.GetWorkingDirectory();
            _viewModel = viewModel;
            _clinicalSystemAttachmentWindowFactory = clinicalSystemAttachmentWindowFactory;
            DataContext = _viewModel;
            InitializeComponent();

            // bind events
            _viewModel.MessageWindowRefreshing += OnViewModelMessageWindowRefreshing;
            toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            toolbar.DefualtLocationClicked += Toolbar_DefualtLocationClicked;
            toolbar.WindowDragged += Toolbar_WindowDragged;
            // A category change filters the templates and may select one, which in turn fires the
            // template handler.
            ipcbotemplateCategory.SelectionChanged += IpcbotemplateCategory_SelectionChanged;
            ipcboTemplate.SelectionChanged += IpcboTemplate_SelectionChanged;

            // Bind lists to the controls and set some formatting after the data source is set
            ipcboTemplate.ItemsSource = _viewModel.ListTemplateItems;
            // These property-path strings are resolved by name on ListTemplate, so renaming those
            // properties breaks display without a compile error.
            ipcboTemplate.DisplayMemberPath = "TitleToUseInList";
            ipcboTemplate.SelectedValuePath = "Text";

            // The drop-down opens only when there are items. Synchronizing keeps the selection in
            // step with the collection view's current item.
            ipcboTemplate.IsDropDownOpen = _viewModel.ListTemplateItems.Count > 0;
            ipcboTemplate.IsSynchronizedWithCurrentItem = _viewModel.ListTemplateItems.Count > 0;

            ipcbotemplateCategory.ItemsSource = _viewModel.PatientMessageWindowTemplateCategories;
            ipcbotemplateCategory.DisplayMemberPath = "Title";

            ipcbotemplateCategory.IsDropDownOpen = _viewModel.PatientMessageWindowTemplateCategories.Count > 0;

            ipcbotemplateCategory.IsSynchronizedWithCurrentItem = _viewModel.PatientMessageWindowTemplateCategories.Count > 0;

        }

        /// <summary>
        /// Because this is async void, nothing can catch its exceptions upstream, so the awaited
        /// fetch is wrapped here. The text is written before SetContentFromTemplate runs.
        /// </summary>
        private async void IpcboTemplate_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Find selected template
                if(ipcboTemplate.SelectedIndex != -1)
                {
                    // Both ItemsSource assignments in this window draw from ListTemplateItems, so
                    // the cast holds.
                    var selectedTemplate = (ListTemplate)ipcboTemplate.SelectedItem;

                    var templateText =
                        await _viewModel.RequestApi.GetMessageTemplateText(selectedTemplate);

                    iptxtMessage.Text = templateText.Text;
                    _viewModel.SetContentFromTemplate();
                }
                else
                {
                    // A cleared selection empties the message, which also happens whenever the
                    // category handler resets the index to -1.
                    iptxtMessage.Text = "";
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the message text is left as it was.
                Log.LogError("IpcboTemplate_SelectionChanged", "MessageWindow", ex.ToString(), "", "0", this);
            }
            
        }
      
        /// <summary>
        /// Reassigning ItemsSource swaps any category filter for the full template list. The
        /// category combo's synchronization is not re-set here.
        /// </summary>
        private void OnViewModelMessageWindowRefreshing(object sender, EventArgs e)
        {
            ipcboTemplate.ItemsSource = _viewModel.ListTemplateItems;
            ipcbotemplateCategory.ItemsSource = _viewModel.PatientMessageWindowTemplateCategories;
            ipcboTemplate.IsDropDownOpen = _viewModel.ListTemplateItems.Count > 0;
            ipcbotemplateCategory.IsDropDownOpen = _viewModel.PatientMessageWindowTemplateCategories.Count > 0;
            ipcboTemplate.IsSynchronizedWithCurrentItem = _viewModel.ListTemplateItems.Count > 0;
        }
      
        private void IpcbotemplateCategory_SelectionChanged(object sender, EventArgs e)
        {
           // Clearing the category does nothing, so the template list stays as it was.
           if(ipcbotemplateCategory.SelectedIndex != -1)
           {
                try
                {
                    // Find correct template category
                    var catTemplates = 
                        _viewModel.PatientMessageWindowTemplateCategories
                        .Find(tc => tc.ID == ((TemplateCategory)ipcbotemplateCategory.SelectedItem).ID);

                    if (catTemplates != null)
                    {
                        // For example, category ID 3 with templates in categories 3, 3 and 5
                        // leaves two entries.
                        ipcboTemplate.ItemsSource = _viewModel.ListTemplateItems.Where(t => t.CategoryID == catTemplates.ID).ToList();
                        // This fires the template handler with index -1, which clears the message
                        // text.
                        ipcboTemplate.SelectedIndex = -1; 
                        // With exactly one template, the selection stays at -1 and the user must
                        // pick it.
                        if (ipcboTemplate.Items.Count > 1) // If there is more than one item, choose first
                        {
                            ipcboTemplate.SelectedIndex = -1;
                            // Selecting index 0 raises the template SelectionChanged, which loads
                            // the first template's text.
                            ipcboTemplate.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        ipcboTemplate.SelectedIndex = -1;
                    }

                    // This runs after the template list has been replaced.
                    _viewModel.UpdateSelectedTemplateCategoryIndex();
                }
                catch (Exception ex)
                {
                    Log.LogError("IpcbotemplateCategory_SelectionChanged", "MessageWindow", ex.ToString(), "", "0", this);
                }
            }
        }
 
        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            // DragMove needs the left mouse button held down.
            DragMove();
        }

        private void Toolbar_DefualtLocationClicked(object sender, EventArgs e)
        {
            SetToDefaultLocation();
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Close raises Closing, which cleans up and unregisters, and then Closed, which
                // unsubscribes.
                Hide();
                Close();
            }
            catch (Exception ex)
            {
                Log.LogError("Toolbar_CloseButtonClicked", "MessageWindow", ex.ToString(), "", "0", this);
            }

        }

        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Starts a new Explorer process with no path, so it opens at Explorer's default
                // location.
                Process.Start("explorer.exe");
            }
            catch (Exception ex)
            {
                Log.LogError("Toolbar_LinkButtonClicked", "Current Form", ex.ToString(), "", "0", this);
            }
        }

        private void OrderTemplates()
        {
            // Replaces ItemsSource with a new sorted list, which drops any category filter.
            ipcboTemplate.ItemsSource = _viewModel.ListTemplateItems.OrderBy(x => x.TitleToUseInList).ToList();
        }

        /// <summary>
        /// Moves the application's main window, not this one. With a virtual screen height of 1080
        /// and an ActualHeight of 400, it sets Top to 1080 - 430 = 650 and Left to 0.
        /// </summary>
        private void SetToDefaultLocation()
        {
            Window frmParent = Application.Current.MainWindow;
            frmParent.Top = SystemParameters.VirtualScreenHeight - (ActualHeight + 30);
            frmParent.Left = 0;
            frmParent.Show();
            HelperManager.SetWindowBehind(this);
        }

        /// <summary>
        /// Copies the main window's position only when its Top and Left both fall inside the
        /// virtual screen size. A Left of 2000 on a 1920-wide screen falls through to the default
        /// location.
        /// </summary>
        private void SetWindowPos()
        {
            Window frmParent = Application.Current.MainWindow;
            if (frmParent.Top < SystemParameters.VirtualScreenHeight)
            {
                if (frmParent.Left < SystemParameters.VirtualScreenWidth)
                {
                    Left = frmParent.Left;
                    Top = frmParent.Top;
                    return;
                }
            }
            SetToDefaultLocation();
        }

        private void btnPatientOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only top-level files are enumerated, and subfolders are untouched. The first exception,
        /// such as a missing folder or a locked file, ends the loop silently and leaves the rest of
        /// the files.
        /// </summary>
        private void CleanUpFiles()
        {
            try
            {
                var uploadFiles = new DirectoryInfo(_workFolder).EnumerateFiles();

                foreach (var file in uploadFiles)
                {
                    file.Delete();
                }
            }
            catch
            {
                //Do nothing
            }
        }

        private void bntUploadAttachment_Click(object sender, RoutedEventArgs e)
        {
             // Opens the attachment menu that holds the clinical-system option.
             ctxAttachmentMenu.IsOpen = true;
        }

        private void toolbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Filtering to the left button matters because DragMove throws when that button is not
            // pressed.
            if (e.ChangedButton == MouseButton.Left)
            {
                // Drag the window
                 DragMove();
            }
        }

        private void miAttachFromClinicalSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var attachments = new List<Attachment>();
                var recordsSystemType = _viewModel.RequestApi.RecordsSystemType;

                // Any other records system throws NotSupportedException, which the catch below
                // logs.
                switch (recordsSystemType)
                {
                    case ClinicalRecordsSystemType.Emis:
                        attachments = GetEmisAttachments();
                        break;

                    case ClinicalRecordsSystemType.Tpp:
                        attachments = GetTPPAttachments();
                        break;

                    default:
                        throw new NotSupportedException();
                }

                // An empty list also results from a failed Tpp call, because GetTPPAttachments
                // returns an empty list on error. Emis failures throw instead and are only logged.
                if (attachments.Count > 0)
                {
                    var clinicalSystemAttachmentWindow = _clinicalSystemAttachmentWindowFactory();
                    clinicalSystemAttachmentWindow.Owner = this;
                    clinicalSystemAttachmentWindow.patientNhsNumberOrHospitlaNumber = _viewModel.GetPatientNhsNumberOrHospitlaNumber();
                    // Escape replaces XML special characters in the title text.
                    clinicalSystemAttachmentWindow.Title = System.Security.SecurityElement.Escape(GlobalVariables.StrINGSgrdAttachment);
                    clinicalSystemAttachmentWindow.SetListViewItems(attachments);
                    clinicalSystemAttachmentWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // ShowDialog returns true only when the dialog sets DialogResult true, and
                    // only then are the checked attachments added.
                    if (clinicalSystemAttachmentWindow.ShowDialog() == true)
                    {
                        _viewModel.AddAttachments(clinicalSystemAttachmentWindow
                            .CheckedAttachments);
                    }

                    clinicalSystemAttachmentWindow.Close();
                }
                else
                {
                    MessageDialog.Show("No records found", this, DisplayMessageType.Message);
                }

            }
            catch (Exception ex)
            {
                Log.LogError("Toolbar_LinkButtonClicked", "Current Form", ex.ToString(), "", "0", this);
            }
        }

        /// <summary>
        /// Caching example: a fetch at 10:00 makes lastTime 10:05. A call at 10:04 returns the
        /// cached list, while a call at 10:06 fetches again.
        /// </summary>
        List<Attachment> GetTPPAttachments()
        {
            List<Attachment> attachments = new List<Attachment>();
            try
            {
                // TPP frequently log the user out if no actions are performed within a period of time,
                // so reuse the cached attachments if they were fetched within the last 5 mins.
                DateTime lastTime = lastTPPAccess.AddMinutes(5);
                DateTime thisTime = DateTime.Now;

                if (lastTime > thisTime)
                {
                    // get from cache
                    if (_attachments != null)
                    {
                        return _attachments;
                    }
                }

                var response = _viewModel.RequestApi.GetAttachments(_viewModel.GetPatientNhsNumberOrHospitlaNumber());

                // Both results count as success. Any other result is logged, and an empty list
                // comes back with the cache and timestamp unchanged.
                if (response.Result == CALL_RESULT.iCR_SUCCESS ||
                    response.Result == CALL_RESULT.iCR_ALREADY_EXISTS)
                {
                    lastTPPAccess = DateTime.Now;
                    _attachments = response.Attachments;
                    return _attachments;
                }
                else
                    Log.LogError("Toolbar_LinkButtonClicked", "Current Form", response.Result.ToString(), "", "0", this);
            }
            catch (Exception ex)
            {
                Log.LogError("Toolbar_LinkButtonClicked", "Current Form", ex.ToString(), "", "0", this);
            }
            return attachments;
        }

        /// <summary>
        /// Emis is never cached. A non-success result throws with the result name, and the caller
        /// catches and logs it.
        /// </summary>
        List<Attachment> GetEmisAttachments()
        {
            var attachments = new List<Attachment>();

                var response = _viewModel.RequestApi.GetAttachments(_viewModel.GetPatientNhsNumberOrHospitlaNumber());

                if (response.Result == CALL_RESULT.iCR_SUCCESS)
                {
                    attachments = response.Attachments;
                }
                else
                {
                    throw new Exception(response.Result.ToString());
                }
            return attachments;
        }

        private void delete_MouseEnter(object sender, MouseEventArgs e)
        {
           // Shows the hover image while the pointer is over the delete control.
           deleteIcon.IconState = AlnelixComponents.ImageControls.alnelixControl.mouseState.MouseOver;
        }

        private void delete_MouseLeave(object sender, MouseEventArgs e)
        {
            // Returns the delete icon to its normal state when the pointer leaves.
            deleteIcon.IconState = AlnelixComponents.ImageControls.alnelixControl.mouseState.Enabled;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The files are removed before unregistering, while the view model still knows this
            // window.
            CleanUpFiles();
            _viewModel.RegisterWindow(null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears leftover files before the view model is given this window.
            CleanUpFiles();
            _viewModel.RegisterWindow(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribing stops the view model's event from keeping a reference to the closed
            // window.
            _viewModel.MessageWindowRefreshing -= OnViewModelMessageWindowRefreshing;
        }
    }
}
