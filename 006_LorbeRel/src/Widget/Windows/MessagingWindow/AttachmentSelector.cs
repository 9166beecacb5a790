/*
 * Lets the user pick message attachments from several sources (clinical-system files, desktop
 * files, a patient care summary, an NHS condition link or a Selfbook slot). Each source shows a
 * modal dialog owned by OwningWindow, stores the choice in a property and raises a matching change
 * event. Callers pass the current and maximum file counts. The file paths reject a whole selection
 * that would pass the maximum and drop single files over the configured size limit, reporting each
 * problem through the confirmation provider. Except on the patient care summary path, a cancelled
 * dialog raises AttachmentWindowClosed instead.
 */
using TordeNia.DataAccess.Messaging;
using TordeNia.DataAccess.NHS;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess.FileSystem;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.MessageDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using TordeNia.DataAccess.Selfbook;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Holds the latest selection of each attachment kind in its properties, so a later selection
    /// of the same kind overwrites the earlier one and subscribers must read the property while the
    /// change event is being handled.
    /// </summary>
    public class AttachmentSelector : IAttachmentSelector
    {
        private readonly IFileSystemRepository _fileSystemRepository;
        private readonly IBuddyState _buddyState;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Each attach call invokes its factory once to get the dialog it shows.
        /// </summary>
        private readonly Func<ClinicalSystemAttachmentWindow> _clinicalSystemAttachmentWindowFactory;
        private readonly Func<NHSAdviceAttachmentWindow> _nhsAdviceAttachmentWindowFactory;
        private readonly Func<SelfBookSlotStypeWindow> _selfbookWindowFactory;
        private readonly Func<AttachPatientCareSummaryWindow> _attachPatientCareSummaryWindowFactory;
        private readonly IUserConfirmationProvider _userConfirmationProvider;

        /// <summary>
        /// Only EditSelfbookLink sets this, recording which Selfbook link is being edited; before
        /// that it is Guid.Empty.
        /// </summary>
        private Guid _attachmentId;

        /// <summary>
        /// Takes the maximum file count as {0} and is shared by every path that checks the count
        /// limit.
        /// </summary>
        private const string AttachmentLimitExceeded = "No more than {0} files can be attached. Please remove some and try again.";

        public AttachmentSelector(IFileSystemRepository fileSystemRepository, 
            IBuddyState buddyState,
            ISettingsProvider settingsProvider,
            Func<ClinicalSystemAttachmentWindow> clinicalSystemAttachmentWindowFactory,
            Func<NHSAdviceAttachmentWindow> nhsAdviceAttachmentWindowFactory,
            Func<SelfBookSlotStypeWindow> selfbookWindowFactory,
            Func<AttachPatientCareSummaryWindow> attachPatientCareSummaryWindowFactory,
            IUserConfirmationProvider userConfirmationProvider)
        {
            _fileSystemRepository = fileSystemRepository;
            _buddyState = buddyState;
            _settingsProvider = settingsProvider;
            _clinicalSystemAttachmentWindowFactory = clinicalSystemAttachmentWindowFactory;
            _nhsAdviceAttachmentWindowFactory = nhsAdviceAttachmentWindowFactory;
            _selfbookWindowFactory = selfbookWindowFactory;
            _attachPatientCareSummaryWindowFactory = attachPatientCareSummaryWindowFactory;
            _userConfirmationProvider = userConfirmationProvider;
        }

        public FileInfo AttachmentInfo { get; private set; }

        public FileInfo PatientCareSummary { get; private set; }

        public TordeNia.DataAccess.NHS.Condition ConditionInfo { get; private set; }

        public SlotType SelfbookSlot { get; private set; }
        public SelfbookAppointmentType SelfbookAppointmentType { get; private set; }
        public List<int> SelfbookRequestedClinicians { get; private set; }

        /// <summary>
        /// Used as Owner for every dialog and as the parent passed with each limit or size message.
        /// </summary>
        public Window OwningWindow { get; set; }

        public Guid AttachmentId
        {
            get
            {
                return _attachmentId;
            }
        }

        /// <summary>
        /// Used here only to tag trace output and to hand on to the care summary dialog.
        /// </summary>
        public Guid InstanceId { get; set; }

        public event EventHandler AttachmentChanged;
        public event EventHandler PatientCareSummaryChanged;
        public event EventHandler NHSAdviceAttachmentChanged;
        public event EventHandler SelfbookAttachmentChanged;

        public event EventHandler AttachmentWindowClosed;

        public void AttachFileFromClinicalSystem(
            string patientName, 
            string patientClinicalSystemId,
            int currentFileCount,
            int maxFileCount)
        {
            var filePickerWindow = _clinicalSystemAttachmentWindowFactory();

            try
            {
                filePickerWindow.CurrentFileCount = currentFileCount;
                filePickerWindow.AttachmentSelector = this;
                filePickerWindow.Owner = OwningWindow;
                filePickerWindow.PatientClinicalSystemId = patientClinicalSystemId;
                filePickerWindow.PatientName = patientName;
                filePickerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                filePickerWindow.SetTextBoxToInitialFolder();

                var dialogResult = filePickerWindow.ShowDialog();
                // ShowDialog returns bool?, so only an explicit true counts as accepted; false or
                // null takes the closed branch.
                if (dialogResult == true)
                {
                    // total new files count in case we select more than 1
                    // and it crosses limit and user says no to proceed
                    if (currentFileCount + filePickerWindow.FilesToAttach_FullPath.Count > maxFileCount)
                    {
                        // The check covers the whole selection: with 3 attached, 3 picked and a
                        // maximum of 5, 3 + 3 = 6 > 5, so none are added, while picking 2 gives 5
                        // and passes.
                        _userConfirmationProvider.ConfirmAsync(
                            OwningWindow,
                            string.Format(AttachmentLimitExceeded, maxFileCount),
                            "OK");
                    }
                    else 
                    {
                        // Unlike the desktop path, no per-file size check runs here, and each file
                        // raises its own AttachmentChanged because AttachmentInfo holds one file
                        // at a time.
                        foreach(var file in filePickerWindow.FilesToAttach_FullPath)
                        {
                            UpdateAttachmentInfo(new FileInfo(file));
                        }
                    }
                }
                else
                {
                    AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
                }
                // The dialog is closed here after either outcome before the method returns.
                filePickerWindow.Close();
                filePickerWindow = null;
            }
            catch (Exception ex)
            {
                // Any failure while setting up or showing the dialog is traced with InstanceId,
                // and AttachmentWindowClosed is raised as on a cancel.
                System.Diagnostics.Trace.TraceError("AttachmentSelector.AttachFileFromClinicalSystem {0}: Failed to open clinical file exporter: {1}", InstanceId, ex);
                filePickerWindow.Close();
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void AttachFileFromDesktop(int currentFileCount, int maxFileCount)
        {
            // A null result is treated as the user cancelling the file picker.
            var files = _fileSystemRepository.GetFile();
            if (files == null)
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
                return;
            }

            // total new files count in case we select more than 1
            // and it crosses limit and user says no to proceed
            if (currentFileCount + files.Count > maxFileCount)
            {
                // The count uses all picked files before size filtering, so oversized files still
                // count toward the limit. When the limit is passed, nothing is attached and no
                // closed event is raised.
                _userConfirmationProvider.ConfirmAsync(
                    OwningWindow,
                    string.Format(AttachmentLimitExceeded, maxFileCount),
                    "OK");
                return;
            }
            foreach(var file in files)
            {
                // Each file is checked on its own: an oversized one is reported and skipped while
                // the rest are still attached.
                if (IsAttachmentOk(file))
                {
                    UpdateAttachmentInfo(file);
                }
            }
        }

        public void AttachLinkFromNHS()
        {
            // Stores the condition chosen in the NHS advice dialog. No count limit applies here,
            // and a new choice replaces the previous ConditionInfo.
            var nhsAdviceAttachmentWindow = _nhsAdviceAttachmentWindowFactory();
            nhsAdviceAttachmentWindow.Owner = OwningWindow;
            nhsAdviceAttachmentWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var result = nhsAdviceAttachmentWindow.ShowDialog();
            if (result == true)
            {
                ConditionInfo = nhsAdviceAttachmentWindow.SelectedCondition;
                NHSAdviceAttachmentChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The care summary counts as one file against maxFileCount. The file the dialog names must
        /// still pass the size check before PatientCareSummary is set.
        /// </summary>
        public void AttachPatientCareSummary(string patientId, int currentFileCount, int maxFileCount)
        {
            var patientCareSummaryWindow = _attachPatientCareSummaryWindowFactory();
            patientCareSummaryWindow.InstanceId = InstanceId;
            patientCareSummaryWindow.PatientId = patientId;
            patientCareSummaryWindow.Owner = OwningWindow;
            patientCareSummaryWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Retrieval is started before ShowDialog, which blocks until the dialog closes.
            patientCareSummaryWindow.RetrievePatientCareSummary();
            var dialogResult = patientCareSummaryWindow.ShowDialog();
            if (dialogResult == true)
            {
                if (currentFileCount + 1 > maxFileCount)
                {
                    _userConfirmationProvider.ConfirmAsync(
                        OwningWindow,
                        string.Format(AttachmentLimitExceeded, maxFileCount),
                        "OK");
                }
                else if (IsAttachmentOk(new FileInfo(patientCareSummaryWindow.PatientCareSummaryFilename)))
                {
                    UpdatePatientCareSummary(new FileInfo(patientCareSummaryWindow.PatientCareSummaryFilename));
                }
            }
        }

        /// <summary>
        /// All three Selfbook values are copied from the dialog before SelfbookAttachmentChanged is
        /// raised, so handlers see them together.
        /// </summary>
        public void AttachSelfbookLink()
        {
            var selfbookWindow = _selfbookWindowFactory();
            selfbookWindow.Owner = OwningWindow;
            selfbookWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var result = selfbookWindow.ShowDialog();
            if (result == true)
            {
                SelfbookSlot = selfbookWindow.SelectedSlotType;
                SelfbookAppointmentType = selfbookWindow.SelectedAppointmentType;
                SelfbookRequestedClinicians = selfbookWindow.SelectedClinicians;

                SelfbookAttachmentChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void EditSelfbookLink(Guid selfbookLinkId)
        {
            var selfbookWindow = _selfbookWindowFactory();
            // The id is recorded before the dialog opens and stays set even if the edit is
            // cancelled, so AttachmentId names the link being edited when either event fires.
            _attachmentId = selfbookLinkId;
            selfbookWindow.Owner = OwningWindow;
            selfbookWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var result = selfbookWindow.ShowDialog();
            if (result == true)
            {
                SelfbookSlot = selfbookWindow.SelectedSlotType;
                SelfbookAppointmentType = selfbookWindow.SelectedAppointmentType;
                SelfbookRequestedClinicians = selfbookWindow.SelectedClinicians;
                SelfbookAttachmentChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets slot and appointment type to null without raising SelfbookAttachmentChanged.
        /// </summary>
        public void ClearSelfbookLink()
        {
            SelfbookSlot = null;
            SelfbookAppointmentType = null;
        }

        /// <summary>
        /// Only the byte length is compared, and the test is strictly greater than, so a file
        /// exactly at the limit passes. The limit is shown in KB by integer division: a
        /// 5,242,880-byte limit reads 5120 KB, and 1,500 bytes would read 1 KB.
        /// </summary>
        private bool IsAttachmentOk(FileInfo attachmentInfo)
        {
            // PMS-5458: only check size
            if (attachmentInfo.Length > _settingsProvider.MaxAttachmentSizeInBytes)
            {
                var errMessage = "The attachment {0} is larger than the limit. ";
                var message = string.Format(errMessage, attachmentInfo.Name);
                message += string.Format(
                   "{0} {1} KB\n\n",
                   "The maximum attachment size is",
                   _settingsProvider.MaxAttachmentSizeInBytes / 1024);

                // The message is shown without waiting for its result, and false is returned
                // straight away.
                _userConfirmationProvider.ConfirmAsync(
                    OwningWindow,
                    message,
                    "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the property before raising AttachmentChanged so handlers read the new file; with
        /// no subscribers the value is still stored.
        /// </summary>
        private void UpdateAttachmentInfo(FileInfo info)
        {
            AttachmentInfo = info;
            if (AttachmentChanged == null)
            {
                return;
            }
            AttachmentChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same order as UpdateAttachmentInfo: store first, then notify only if someone is
        /// subscribed.
        /// </summary>
        private void UpdatePatientCareSummary(FileInfo patientCareSummary)
        {
            PatientCareSummary = patientCareSummary;
            if (PatientCareSummaryChanged == null)
            {
                return;
            }
            PatientCareSummaryChanged(this, EventArgs.Empty);
        }
    }
}
