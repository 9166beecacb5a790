/*
 * Lets the user attach one of three things to a message: a file from the desktop, a document held
 * by the patient's clinical system, or an NHS advice condition. The outcome is reported through
 * events. Each Attach method opens a modal dialog centred on OwningWindow. A chosen file is stored
 * in AttachmentInfo and announced by AttachmentChanged, and a chosen condition is stored in
 * ConditionInfo and announced by NHSAdviceAttachmentChanged. A cancelled dialog raises
 * AttachmentWindowClosed. The clinical system adapter is read from the shared buddy state on every
 * use, so calls go to whatever adapter is current at that moment.
 */
namespace TordeNia.Widget.MessagingWindow
{
    using DataAccess.FileSystem;
    using TordeNia.DataAccess.NHS;
    using TordeNia.Common;
    using TordeNia.Widget.BuddyCommon;
    using TordeNia.Widget.ClinicalSystems;
    using TordeNia.Widget.MessageDialogs;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    using TordeNia.Widget.TargetSystems;

    public class AttachmenSelector : IAttachmenSelector
    {
        private readonly IFileSystemRepository _fileSystemRepository;
        private readonly IBuddyState _buddyState;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Factories give a new window for every call, because a WPF window cannot be shown again
        /// once it has been closed.
        /// </summary>
        private readonly Func<ClinicalSystemAttachmentWindow> _clinicalSystemAttachmentWindowFactory;
        private readonly Func<NHSAdviceAttachmentWindow> _nhsAdviceAttachmentWindowFactory;

        public AttachmenSelector(
            IFileSystemRepository fileSystemRepository,
            IBuddyState buddyState,
            ISettingsProvider settingsProvider,
            Func<ClinicalSystemAttachmentWindow> clinicalSystemAttachmentWindowFactory,
            Func<NHSAdviceAttachmentWindow> nhsAdviceAttachmentWindowFactory)
        {
            _fileSystemRepository = fileSystemRepository;
            _buddyState = buddyState;
            _settingsProvider = settingsProvider;
            _clinicalSystemAttachmentWindowFactory = clinicalSystemAttachmentWindowFactory;
            _nhsAdviceAttachmentWindowFactory = nhsAdviceAttachmentWindowFactory; 
        }

        public FileInfo AttachmentInfo { get; private set; }

        public Condition ConditionInfo { get; private set; }

        public Window OwningWindow { get; set; }

        public event EventHandler AttachmentChanged;

        public event EventHandler NHSAdviceAttachmentChanged;

        public event EventHandler AttachmentWindowClosed;

        public void AttachFileFromClinicalSystem()
        {
            // The try covers both the fetch and the dialog, so an unexpected call result thrown by
            // GetAttachmentsFromClinicalSystem ends as an error message instead of propagating to
            // the caller.
            try
            {
                var attachments = GetAttachmentsFromClinicalSystem();
                // An empty list shows an information message and raises no event at all.
                if (attachments.Count > 0)
                {
                    var attachmentWindow = _clinicalSystemAttachmentWindowFactory();
                    attachmentWindow.Owner = OwningWindow;
                    attachmentWindow.PatientName = ClinicalSystem.Patient.FullName;
                    attachmentWindow.Title = ClinicalSystem.TargetSystem + Constants.ClinicalSystemAttachmentsTitle;
                    attachmentWindow.Attachments = attachments;
                    attachmentWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // ShowDialog returns a nullable bool, and only true counts as a selection;
                    // false or null is treated as the window being closed.
                    if (attachmentWindow.ShowDialog() == true)
                    {
                        // Files from the clinical system go straight to UpdateAttachmentInfo and
                        // skip the size check that desktop files pass through.
                        UpdateAttachmentInfo(new FileInfo(attachmentWindow.SelectedFileName));
                    }
                    else
                    {
                        AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
                    }

                    attachmentWindow.Close();
                    attachmentWindow = null;
                }
                else
                {
                    BuddyErrorMessage.DisplayInformationMessage(
                        Constants.NoAttachemntsAvailableFromSystem,
                        OwningWindow,
                        DisplayMessageType.Information);
                }
            }
            catch (Exception ex)
            {
                BuddyErrorMessage.DisplayErrorMessage(
                    Constants.GpBuddyErrorTitle,
                    Constants.GpBuddyAttachmentError,
                    ex.Message,
                    string.Empty,
                    Constants.DefaultErrorCategoryErrNumber,
                    OwningWindow);
            }
        }

        public void AttachFileFromDesktop()
        {
            var attachmentInfo = _fileSystemRepository.OpenFileFromDesktop();
            // A null result from the repository is handled like a cancelled dialog.
            if (attachmentInfo == null)
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
                return;
            }

            // An oversized file shows its error inside IsAttachmentOk and leaves AttachmentInfo
            // and the events untouched.
            if (IsAttachmentOk(attachmentInfo))
            {
                UpdateAttachmentInfo(attachmentInfo);
            }
        }

        public void AttachLinkFromNHS()
        {
            var attachmentWindow = _nhsAdviceAttachmentWindowFactory();
            attachmentWindow.Owner = OwningWindow;
            attachmentWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (attachmentWindow.ShowDialog() == true)
            {
                // Only ConditionInfo changes here, so any file already held in AttachmentInfo is
                // kept alongside the condition.
                ConditionInfo = attachmentWindow.SelectedCondition;
                NHSAdviceAttachmentChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AttachmentWindowClosed?.Invoke(this, EventArgs.Empty);
            }

            attachmentWindow = null;
        }

        // Check that we are below the maximum attachment configuration limit for Message Buddy
        private bool IsAttachmentOk(FileInfo attachmentInfo)
        {
            // The comparison uses bytes, and the megabyte setting only appears in the message
            // text. With a limit of 5242880 bytes, a 5242881-byte file is rejected, while one of
            // exactly 5242880 bytes passes.
            if (attachmentInfo.Length > _settingsProvider.MaximumAttachmentSizeInBytesMessaging)
            {
                var messageDialogInfo = BuddyErrorMessage.BuildMessageDisplayInformation(ConstantValues.MessageType_TaskCompleted);
                string errMessageTitle = Constants.GpBuddyErrorTitle;
                // The file name fills the placeholder in the message template that comes from the
                // message type.
                string errorMessage = string.Format(messageDialogInfo.MessageBoxDisplayTest, attachmentInfo.Name);
                string errMessageInnerText = string.Empty;
                string errorCategory = string.Format(Constants.AttachmentSizeError, _settingsProvider.MaximumAttachmentSizeInMegaBytesMessaging);
                // The button enum's integer value is passed as a string in the same argument
                // position where the catch block above passes an error number.
                int buttonType = (int)messageDialogInfo.DisplayButtons;

                BuddyErrorMessage.DisplayErrorMessage(
                    errMessageTitle,
                    errorMessage,
                    errMessageInnerText,
                    errorCategory,
                    buttonType.ToString(),
                    OwningWindow);

                return false;
            }

            return true;
        }

        private void UpdateAttachmentInfo(FileInfo info)
        {
            // The property is set before the event is raised, so handlers read the new file.
            AttachmentInfo = info;
            AttachmentChanged?.Invoke(this, EventArgs.Empty);
        }

        private List<Attachment> GetAttachmentsFromClinicalSystem()
        {
            // The patient's identifier in the clinical system is looked up first, and that
            // identifier is then used to request the attachments.
            GetAttachmentsResponse response = ClinicalSystem.GetPatientAttachments(ClinicalSystem.GetClinicalSystemIdForPatient(ClinicalSystem.Patient));

            // A no-attachment status is accepted as a normal result instead of an error, and its
            // Attachments list is returned to the caller.
            if (response.callresult == CALL_RESULT.RESPONSE_STATUS_OK || response.callresult == CALL_RESULT.RESPONSE_STATUS_NO_ATTACHMENT)
            {
                return response.Attachments;
            }

            // Any other status throws with that status appended, and AttachFileFromClinicalSystem
            // catches the exception and shows it as an error.
            throw new InvalidOperationException(Constants.AttachmentUnavailablePayloadReceived + response.callresult);
        }

        private IClinicalSystemAdapter ClinicalSystem => _buddyState.ClinicalSystem;
    }
}
