/*
 * The view model loads a patient's attachment list from the clinical system adapter held in the
 * shared buddy state, sorts it newest first, and mirrors it into a search-filtered observable
 * collection that the window binds to. InitialiseAsync must run first, because it stores the
 * patient id that every later download sends to the adapter. Assigning Attachments, or changing
 * SearchText, rebuilds FilteredAttachments through RefreshItems. Selection is tracked by
 * IsSelected flags on the shared attachment objects and is capped together with
 * ExistingAttachmentCount. Downloads copy each document into a subfolder of the work folder named
 * by an instance id, reject files over the configured size, and report progress through IsLoading
 * and ActionHint.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.Common.Exceptions;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.DocumentViewer;
using TordeNia.Widget.ViewModels.DocumentViewer;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.TargetSystems;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Model for the clinical system attachment window
    /// </summary>
    public class ClinicalSystemAttachmentWindowModel : ViewModelBase, IClinicalSystemAttachmentWindowModel
    {
        /// <summary>
        /// A new selection is allowed only while selected plus ExistingAttachmentCount is below
        /// this, so with 3 existing attachments the seventh selection brings the total to 10 and
        /// the eighth is refused.
        /// </summary>
        private const int MaxAttachmentCount = 10;

        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly IBuddyState _buddyState;
        private readonly IBuddyLogger _logger;
        private readonly ISettingsProvider _settingsProvider;
        private string _patientName;
        private string _title;
        private string _searchText;
        private IEnumerable<ClinicalSystemAttachment> _attachments;
        private List<Attachment> _selectedItems;
        private Attachment _selectedItem;
        /// <summary>
        /// Read by the preview command as the name of the download subfolder;
        /// GetSelectedAttachments takes its instance id as an argument instead.
        /// </summary>
        private Guid _instanceId;
        /// <summary>
        /// Captured once from the directory provider; each download goes into a subfolder of it
        /// named after the instance id.
        /// </summary>
        private string _workFolder;
        private string _actionHint;
        private bool _isLoading;
        private bool _isEnabled;
        /// <summary>
        /// Set by InitialiseAsync and sent with every download request and failure message, so it
        /// holds null until initialisation has run.
        /// </summary>
        private string _patientClinicalSystemId;

        /// <summary>
        /// Compared against the lower-cased result of Path.GetExtension, so entries need the
        /// leading dot and lower case; images and PDFs open in the in-app viewer, other extensions
        /// go to Process.Start.
        /// </summary>
        private readonly IEnumerable<string> ImageExtensions = new[] { ".jpg", ".png", ".gif" };
        private readonly IEnumerable<string> NonPreviewableDocumentExtensions = new[] { ".doc", ".docx", ".rtf", ".msg", ".ppt" };
        private readonly IEnumerable<string> PreviewableDocumentExtensions = new[] { ".pdf" };

        /// <summary>
        /// Initialises a new instance of the <see cref="ClinicalSystemAttachmentWindowModel"/>.
        /// </summary>
        public ClinicalSystemAttachmentWindowModel(IUserConfirmationProvider userConfirmationProvider, IBuddyState buddyState, IBuddyLoggerFactory loggerFactory,
            IDirectoryLocationProvider directoryLocationProvider, ISettingsProvider settingsProvider)
        {
            _userConfirmationProvider = userConfirmationProvider;
            _buddyState = buddyState;
            _logger = loggerFactory.GetLoggerFor<ClinicalSystemAttachmentWindowModel>();
            _workFolder = directoryLocationProvider.WorkFolder;
            _settingsProvider = settingsProvider;
            // Created once and then cleared and refilled in place, so bindings to this instance
            // keep seeing the current filter result.
            FilteredAttachments = new ObservableCollection<ClinicalSystemAttachment>();
            // The command parameter is expected to be the Attachment to preview.
            PreviewAttachmentCommand = new Commands.Application.RelayCommand(ExecutePreviewAttachment);
            this.IsLoading = false;
        }

        /// <summary>
        /// Read from the shared buddy state on every access, so each call uses whichever adapter is
        /// current at that moment.
        /// </summary>
        private IClinicalSystemAdapter ClinicalSystem => _buddyState.ClinicalSystem;

        public ObservableCollection<ClinicalSystemAttachment> FilteredAttachments { get; internal set; }

        public string SelectedFile { get; set; }

        /// <summary>Raised when the attachments have finished loading </summary>
        public event EventHandler AttachmentsLoaded;

        /// <summary>Raised when a previewed attachment is to be attached </summary>
        public event EventHandler<string> AttachPreviewedAttachment;

        public int ExistingAttachmentCount { get; set; }

        public ICommand PreviewAttachmentCommand { get; }

        /// <summary>
        /// Initialise Model
        /// </summary>
        public async void InitialiseAsync(string patientName, string patientClinicalSystemId)
        {
            // The patient id is stored before the fetch because both the failure message in
            // GetAttachmentsFromClinicalSystem and later downloads read it. The adapter call runs
            // on a worker through Task.Run, and its result replaces the empty list. On any failure
            // the error is logged and IsLoading is cleared, but IsEnabled is not set and
            // AttachmentsLoaded is not raised.
            try
            {
                _patientClinicalSystemId = patientClinicalSystemId;
                IsLoading = true;

                // Always set to patient name passed in
                PatientName = patientName;
                Title = ClinicalSystem.TargetSystem + " Attachments";
                ActionHint = "Choose the documents to attach to the message";

                IEnumerable<ClinicalSystemAttachment> attachments = new List<ClinicalSystemAttachment>();

                await Task.Run(() => attachments = GetAttachmentsFromClinicalSystem(patientClinicalSystemId));

                // Sort by attachment date, descending order
                Attachments = attachments.OrderByDescending(s => s.DateWritten);
                IsLoading = false;
                IsEnabled = true;

                AttachmentsLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Load attachments", "Error loading attachments from the clinical system");
                IsLoading = false;
            }
        }
        
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value, nameof(IsLoading));
        }

        /// <summary>
        /// Reflects the full list rather than the filtered one: a null list or one with no items
        /// counts as empty, so a search that matches nothing still leaves this false.
        /// </summary>
        public bool IsEmpty
        {
            get 
            {
                if (Attachments != null)
                {
                    return Attachments.Count() == 0;
                }
                return true;
            }
        }

        public string ActionHint
        {
            get => _actionHint;
            set => SetProperty(ref _actionHint, value, nameof(ActionHint));
        }

        /// <summary>
        /// The setter only raises a change notification for IsValid; IsValid itself is computed
        /// from the IsSelected flags.
        /// </summary>
        public List<Attachment> SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// GetSelectedAttachment falls back to this item's UID and display name when it is called
        /// without a document UID.
        /// </summary>
        public Attachment SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Toggle attachment selected state
        /// </summary>
        public async void ToggleAttachmentSelection(ClinicalSystemAttachment attachment)
        {
            // The passed item is matched by DocumentUID, and the flag is set on the match in
            // Attachments, so the caller's instance may be a different object. Deselecting is
            // always allowed. Selecting is allowed only while the selected count plus
            // ExistingAttachmentCount stays under MaxAttachmentCount, for example 4 selected plus
            // 5 existing gives 9, so one more is accepted. Otherwise a message is shown.
            if (attachment.IsSelected)
            {
                // The match is set to the opposite of the passed item's flag, which here is false.
                Attachments.Where(s => s.DocumentUID == attachment.DocumentUID).First().IsSelected = !attachment.IsSelected;
            }
            else if (Attachments.Where(s => s.IsSelected).Count() + ExistingAttachmentCount < MaxAttachmentCount)
            {
                // Guards against a UID that is not in the loaded list; in that case nothing is
                // selected.
                if (Attachments != null && Attachments.Where(s => s.DocumentUID == attachment.DocumentUID).Count() > 0)
                {
                    Attachments.Where(s => s.DocumentUID == attachment.DocumentUID).First().IsSelected = !attachment.IsSelected;
                }
            }
            else
            {
                // The model is disabled while the message is open, so further toggles cannot run
                // until it is dismissed.
                IsEnabled = false;
                await _userConfirmationProvider.ConfirmAsync(OwningWindow, "The maximum number of attachments has been reached.", "Attachments");
                IsEnabled = true;
            }

            // Raised on every path so the bound lists and the IsValid state refresh even when the
            // limit blocked the change.
            OnPropertyChanged(nameof(Attachments));
            OnPropertyChanged(nameof(FilteredAttachments));
            OnPropertyChanged(nameof(IsValid));
        }

        public void ClearSelection()
        {
            // ToList materialises the sorted list, but its elements are the shared objects, so
            // flags are cleared for items in both Attachments and FilteredAttachments.
            Attachments.ToList().ForEach((ClinicalSystemAttachment s) => s.IsSelected = false);
            OnPropertyChanged(nameof(Attachments));
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// Indicates whether any attachment is selected
        /// </summary>
        public bool IsValid => Attachments?.Where(s => s.IsSelected).Count() > 0;
        /// <summary>Search filter text </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // RefreshItems is called after every assignment, even when SetProperty finds the
                // value unchanged.
                SetProperty(ref _searchText, value, nameof(SearchText));
                RefreshItems();
            }
        }

        public string PatientName
        {
            get => _patientName;
            set
            {
                SetProperty(ref _patientName, value, nameof(PatientName));
                OnPropertyChanged(nameof(PatientName));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value, nameof(Title));
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// The preview command uses the field behind this property as the subfolder name for the
        /// file it downloads.
        /// </summary>
        public Guid InstanceId
        {
            get => _instanceId;
            set => SetProperty(ref _instanceId, value, nameof(InstanceId));
        }

        /// <summary>
        /// List of attachments to be filtered
        /// </summary>
        public IEnumerable<ClinicalSystemAttachment> Attachments
        {
            get => _attachments;
            set
            {
                // Every assignment, including the sorted query from InitialiseAsync, rebuilds
                // FilteredAttachments.
                SetProperty(ref _attachments, value, nameof(Attachments));
                RefreshItems();
            }
        }

        /// <summary>Enables / disables whole model </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value, nameof(IsEnabled));
        }

        /// <summary>
        /// Filter attachments
        /// </summary>
        private async void RefreshItems()
        {
            // A non-empty search keeps only items accepted by MatchesSearchText; a null or empty
            // search shows the whole list. The collection is cleared and refilled rather than
            // replaced, so the view keeps its binding to the same instance.
            if (_searchText != null && _searchText.Length > 0)
            {
                FilteredAttachments.Clear();
                Attachments.Where(new Func<ClinicalSystemAttachment, bool>(MatchesSearchText)).ToList().ForEach((ClinicalSystemAttachment s) => FilteredAttachments.Add(s));
            }
            else
            {
                FilteredAttachments.Clear();
                Attachments.ToList().ForEach((ClinicalSystemAttachment s) => FilteredAttachments.Add(s));
            }
            // IsEmpty and IsValid are derived values, so their notifications are raised here,
            // after every rebuild.
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(FilteredAttachments));
        }

        private List<ClinicalSystemAttachment> GetAttachmentsFromClinicalSystem(string patientClinicalSystemId)
        {
            // Runs on the worker started by InitialiseAsync. A success result and
            // DISABLED_ON_CLINICAL_SYSTEM are both accepted, and each adapter record is copied
            // into a new ClinicalSystemAttachment. Any other result throws with the call result
            // and the adapter's message, which InitialiseAsync catches and logs.
            var result = ClinicalSystem.GetPatientAttachments(patientClinicalSystemId);
            if (result.callresult == CALL_RESULT.CALL_SUCCESS || result.callresult == CALL_RESULT.DISABLED_ON_CLINICAL_SYSTEM)
            {
                var finalAttachmentList = new List<ClinicalSystemAttachment>();

                foreach (var attachment in result.Attachments)
                {
                    // A fresh object per record gives the window its own instances, whose
                    // IsSelected flags change during selection.
                    var tempAttachment = new ClinicalSystemAttachment();
                    tempAttachment.DocumentName = attachment.DocumentName;
                    tempAttachment.FileName = attachment.FileName;
                    tempAttachment.DocumentType = attachment.DocumentType;
                    tempAttachment.FileSize = attachment.FileSize;
                    tempAttachment.MimeType = attachment.MimeType;
                    tempAttachment.DocumentUID = attachment.DocumentUID;
                    tempAttachment.Owner = attachment.Owner;
                    tempAttachment.DateWritten = attachment.DateWritten;

                    finalAttachmentList.Add(tempAttachment);
                }

                return finalAttachmentList;
            }
            else
            {
                throw new Exception(
                string.Format(
                    "{0}: Failed To Download Patient Attachment list for Patient '{1}' Code:'{2}' Msg:'{3}'",
                        nameof(GetAttachmentsFromClinicalSystem),
                            _patientClinicalSystemId,
                                result.callresult,
                                    result.ErrorMessage
                    )
                );
            }
        }

        /// <summary>
        /// Preview selected attachment
        /// </summary>
        private async void ExecutePreviewAttachment(object obj)
        {
            // The attachment is downloaded on a worker into the preview subfolder, then handled by
            // extension. Images and PDFs open in a modal viewer, other non-empty extensions are
            // passed to Process.Start, and any exception is logged and reported to the user in a
            // message.
            try
            {
                ActionHint = "Downloading the document from the clinical system...";
                IsLoading = true;
                OnPropertyChanged(nameof(ActionHint));
                OnPropertyChanged(nameof(IsLoading));

                var attachment = obj as Attachment;
                var result = string.Empty;
                await Task.Run(() => result = GetSelectedAttachment(_instanceId, attachment.DisplayName, attachment.DocumentUID));

                // For "Scan.JPG" the extension becomes ".jpg" and matches ImageExtensions; an
                // empty result path yields an empty extension, so neither branch runs and nothing
                // opens.
                var extName = Path.GetExtension(result).ToLower();
                if (ImageExtensions.Contains(extName) || PreviewableDocumentExtensions.Contains(extName))
                {
                    var doc = new DocumentViewerWindow(new DocumentViewerViewModel(result, false));
                    doc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    doc.Owner = OwningWindow;
                    // ShowDialog blocks until the viewer closes; only a true result raises
                    // AttachPreviewedAttachment with the saved path.
                    var dialogResult = doc.ShowDialog();
                    if (dialogResult == true)
                    {
                        AttachPreviewedAttachment?.Invoke(this, result);
                    }
                }
                else if (extName != string.Empty)
                {
                    var process = Process.Start(result);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Preview attachment", "Error previewing attachment");
                IsLoading = false;
                await _userConfirmationProvider.ConfirmAsync(OwningWindow, "The attachment could not be previewed.", "Attachments");
            }
        }

        /// <summary>
        /// Download selected attachment
        /// </summary>
        public string GetSelectedAttachment(Guid instanceId, string filename = "", string documentUid = "")
        {
            // Returns the saved file path, or an empty string when the response is null, has a
            // result other than success or ADAPTER_NOT_FOUND, or has no response or document file.
            // The file goes to workFolder/instanceId/name and replaces any earlier copy there.
            try
            {
                var docToDownload = string.Empty;
                var fileName = string.Empty;
                // With a blank UID, SelectedItem supplies both the UID and the name, and the
                // filename argument is ignored.
                if (string.IsNullOrWhiteSpace(documentUid))
                {
                    docToDownload = SelectedItem.DocumentUID;
                    fileName = SelectedItem.DisplayName;
                }
                else
                {
                    docToDownload = documentUid;
                    fileName = filename;
                }

                ActionHint = "Downloading the document from the clinical system...";
                OnPropertyChanged(nameof(ActionHint));
                IsLoading = true;

                //Create Working Folder if not created
                if (!Directory.Exists(_workFolder))
                {
                    CreateWorkDirectory(_workFolder);
                }
                
                // The adapter is given the work folder, and the response's DocumentFile is then
                // used as the source path for File.Copy.
                GetDocumentResponse documentResponse = ClinicalSystem.GetPatientAttachment(_patientClinicalSystemId, docToDownload, _workFolder);

                string filepath = string.Empty;
                if (documentResponse != null)
                {
                    if (documentResponse.CallResult == CALL_RESULT.CALL_SUCCESS)
                    {
                        if (documentResponse.Response != null)
                        {
                            if (documentResponse.Response.DocumentFile != null)
                            {
                                // The limit is converted to bytes: with MaxAttachmentSizeInMb of 5
                                // the maximum is 5,242,880 bytes, and a file of 5,242,881 bytes
                                // throws AttachmentTooLargeException.
                                var maxSize = (_settingsProvider.MaxAttachmentSizeInMb * (1024d * 1024d));
                                // Path.GetFileName drops any directory part of the display name,
                                // so "..\x\report.pdf" is saved as "report.pdf" inside the
                                // instance subfolder.
                                var safeFileName = Path.GetFileName(fileName);

                                // Create New folder in root working folder for sub folders
                                if (!Directory.Exists(Path.Combine(_workFolder, instanceId.ToString())))
                                {
                                    Directory.CreateDirectory(Path.Combine(_workFolder, instanceId.ToString()));
                                }

                                var saveLocation = Path.Combine(_workFolder, instanceId.ToString(), safeFileName);

                                //Delete file if it already exists prior to saving again
                                if (File.Exists(saveLocation))
                                {
                                    // File.Copy without an overwrite flag throws if the
                                    // destination exists, so the old copy is removed first.
                                    File.Delete(saveLocation);
                                }

                                //Save Streamed File to Working Directory
                                File.Copy(documentResponse.Response.DocumentFile, saveLocation);

                                //Check saved file size
                                FileInfo fileInfo = new FileInfo(saveLocation);
                                if (fileInfo.Length <= maxSize)
                                {
                                    SelectedFile = saveLocation;
                                    filepath = saveLocation;
                                }
                                else
                                {
                                    throw new AttachmentTooLargeException(saveLocation);
                                }
                            }
                        }
                    }
                    else if(documentResponse.CallResult == CALL_RESULT.ADAPTER_NOT_FOUND)
                    {
                        throw new Exception("The clinical system is not available");
                    }
                }

                IsLoading = false;
                
                return filepath;
            }
            catch (AttachmentTooLargeException ex1)
            {
                // The size error is rethrown without logging, while other failures are logged
                // first; both paths clear IsLoading before rethrowing.
                IsLoading = false;
                throw ex1;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Download File", "Download Error");
                IsLoading = false;
                throw ex;
            }
        }

        /// <summary>
        /// Download selected attachments
        /// </summary>
        public List<string> GetSelectedAttachments(Guid instanceId)
        {
            // Only items that are selected and also visible through the current search are
            // downloaded, in the order of FilteredAttachments. Unlike the single download, any
            // result other than success throws, and the first failure stops the loop, leaving
            // files copied so far on disk.
            var filepath = new List<string>();
            try
            {
                //Create Working Folder if not created
                if (!Directory.Exists(_workFolder))
                {
                    CreateWorkDirectory(_workFolder);
                }

                ActionHint = "Downloading the document from the clinical system..."; 
                OnPropertyChanged(nameof(ActionHint));
                IsLoading = true;

                var docToDownload = string.Empty;
                var fileName = string.Empty;
                foreach(var s in ((IEnumerable<ClinicalSystemAttachment>)FilteredAttachments).Where(s => s.IsSelected))
                {
                    docToDownload = s.DocumentUID;
                    fileName = s.DisplayName;
                    GetDocumentResponse documentResponse = ClinicalSystem.GetPatientAttachment(_patientClinicalSystemId, docToDownload, _workFolder);

                    if (documentResponse != null)
                    {
                        if (documentResponse.CallResult == CALL_RESULT.CALL_SUCCESS)
                        {
                            if (documentResponse.Response != null)
                            {
                                if (documentResponse.Response.DocumentFile != null)
                                {
                                    var maxSize = (_settingsProvider.MaxAttachmentSizeInMb * (1024d * 1024d));
                                    var safeFileName = Path.GetFileName(fileName);

                                    // Create New folder in root working folder for sub folders
                                    if (!Directory.Exists(Path.Combine(_workFolder, instanceId.ToString())))
                                    {
                                        Directory.CreateDirectory(Path.Combine(_workFolder, instanceId.ToString()));
                                    }

                                    var saveLocation = Path.Combine(_workFolder, instanceId.ToString(), safeFileName);
                                    // Names are made unique only against paths saved in this call,
                                    // so a second "report.pdf" becomes "report (1).pdf" and a
                                    // third becomes "report (2).pdf".
                                    var copyIndex = 1;
                                    while (filepath.Contains(saveLocation))
                                    {
                                        saveLocation = Path.Combine(_workFolder, instanceId.ToString(), Path.GetFileNameWithoutExtension(safeFileName) + " (" + copyIndex++ + ")" + Path.GetExtension(safeFileName));
                                    }

                                    //Delete file if it already exists prior to saving again
                                    if (File.Exists(saveLocation))
                                    {
                                        File.Delete(saveLocation);
                                    }

                                    //Save Streamed File to Working Directory
                                    File.Copy(documentResponse.Response.DocumentFile, saveLocation);

                                    //Check saved file size
                                    FileInfo fileInfo = new FileInfo(saveLocation);
                                    if (fileInfo.Length <= maxSize)
                                    {
                                        // SelectedFile ends up holding the path of the last file
                                        // saved.
                                        SelectedFile = saveLocation;
                                        filepath.Add(saveLocation);
                                    }
                                    else
                                    {
                                        throw new AttachmentTooLargeException(saveLocation);
                                    }
                                }
                            }
                        }
                        else if (documentResponse.CallResult == CALL_RESULT.ADAPTER_NOT_FOUND)
                        {
                            throw new Exception("The clinical system is not available");
                        }
                        else
                        {
                            // Includes the display name and the call result code, so the log shows
                            // which attachment stopped the batch.
                            throw new Exception(string.Format("Failed to download attachment '{0}' Code:'{1}'", fileName, documentResponse.CallResult));
                        }
                    }
                }

                IsLoading = false;

                return filepath;
            }
            catch (AttachmentTooLargeException ex1)
            {
                IsLoading = false;
                throw ex1;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Download File", "Download Error");
                IsLoading = false;
                throw ex;
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders; a failure is logged
        /// and rethrown, so the download that called this stops.
        /// </summary>
        private void CreateWorkDirectory(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                } 
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Create attachment work directory", "Error creating work directory for attachments");
                throw ex;
            }            
        }

        /// <summary>
        /// Deletes only the files directly in the work folder; the instance subfolders and their
        /// contents are left in place.
        /// </summary>
        private void ClearWorkDirectory()
        {
            foreach (var file in new DirectoryInfo(_workFolder).GetFiles())
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Case-insensitive substring match on DisplayName first, then on DocumentType, with a null
        /// type treated as empty; searching "path" matches "Pathology.pdf" or a DocumentType such
        /// as "Pathology Report". It is only called while the search text is non-empty.
        /// </summary>
        private bool MatchesSearchText(ClinicalSystemAttachment s)
        {
            if (!s.DisplayName.ToLower().Contains(_searchText.ToLower()))
            {
                return (s.DocumentType ?? string.Empty).ToLower().Contains(_searchText.ToLower());
            }
            return true;
        }
    }
}
