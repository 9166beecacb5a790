/*
 * Part of the email-sending view model: helpers match an attachment against the selector's chosen
 * one, warning texts become show flags, and a nested object carries a message's patient,
 * recipient, text and attachment data.
 */
using TordeNia.Widget.Common;
using TordeNia.Widget.MessagingWindow;
using System;
using System.Collections.Generic;

namespace TordeNia.Widget.Email
{
    public partial class SendEmailViewModel : SendMessageViewModelBase, Email.ISendEmailViewModel
    {
        #region Methods

        /// <summary>
        /// True when the attachment's Id equals the selector's current AttachmentId, so it can
        /// serve as a predicate over attachment lists.
        /// </summary>
        private bool IsSelectedAttachment(IAttachment s)
        {
            return s.Id == _attachmentSelector.AttachmentId;
        }

        private bool IsSelectedAttachmentForUpload(IAttachment s)
        {
            return s.Id == _attachmentSelector.AttachmentId;
        }

        /// <summary>
        /// Each flag follows its warning text: an empty string hides the warning, and any text of
        /// length one or more shows it.
        /// </summary>
        private void ApplyFeatureFlags()
        {
            ShowRecipientBlankWarning = RecipientWarning.Length > 0;
            ShowAttachmentWarning = AttachmentFileNotFoundWarning.Length > 0;
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Plain settable container passed on as ISendMessageParams; it sets no defaults, so
        /// Attachments stays null until assigned.
        /// </summary>
        public class SendMessageParameters : ISendMessageParams
        {
            #region Properties

            public string PatientClinicalSystemId { get; set; }

            public string PatientId { get; set; }

            public RecipientViewModel Recipient { get; set; }

            public string PatientNameAgeGender { get; set; }
            public string Subject { get; set; }
            public string MessageText { get; set; }
            public string MessageTextForPatientRecord { get; set; }
            public bool HasAttachment { get; set; }

            public List<IAttachment> Attachments { get; set; }
            public bool SaveToClinicalSystem { get; set; }
            public bool IncludePatientCareSummary { get; set; }

            #endregion Properties
        }

        #endregion Classes
    }
}
