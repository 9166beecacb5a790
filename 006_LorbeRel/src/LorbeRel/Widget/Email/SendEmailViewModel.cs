/*
 * Prepares an email message for sending from the widget. SendMessage stores the message text and
 * the resend details in fields, fetches the patient's details from the target system and keeps
 * them as a serialized byte array, then awaits Initialise. When attachments are allowed, it counts
 * the attachments that have content for the sent-message view. It finally clears
 * StateChangedEvent.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using TordeNia.ClinicalSystems.PatientEncounterComms;
using TordeNia.ClinicalSystems.request;
using TordeNia.Common.Enums;
using TordeNia.DataAccess;
using TordeNia.DataAccess.Widget.MsgWindow.AddAttachmentToPatientRecord;
using TordeNia.DataAccess.Widget.Settings;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Enums;
using TordeNia.Widget.Common.Services;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Notifications;
using TordeNia.Widget.TargetSystems;
using TordeNia.Widget.TargetSystems.Emis;
using Prism.Commands;
using Prism.Events;
using TimerState = TordeNia.Widget.Messages.TimerState;
using Unity;

namespace TordeNia.Widget.Email
{
    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        #region Properties

        public string MessageText
        {
            get { return _messageText; }
            // SetProperty passes the property name so that change notification fires for
            // MessageText.
            set { SetProperty(nameof(MessageText), ref _messageText, value); }
        }


        #endregion

        #region Contructors

        public SendEmailViewModel()
        {
        }


        #endregion

        #region Methods

        public async Task SendMessage(string messageText, bool isFirstMessage, bool isResend, string originalMessageId,
            string originalMessageDate, string patientId)
        {
            // Writes the backing field directly, so no change notification is raised here, unlike
            // through the MessageText setter.
            _messageText = messageText;
            _isFirstMessagePatient = isFirstMessage;
            _isResend = isResend;
            _originalMessageId = originalMessageId;
            _originalMessageDate = originalMessageDate;

            var patientDetails = _targetSystemsService.GetTargetSystemPatientDetails(patientId);

            _patientDetails = Serializer.ConvertObjectToByteArray(patientDetails);

            // Awaited, so the attachment count below is taken only after Initialise has finished.
            await Initialise();

            if (IsAttachmentAllowed)
            {
                // Entries whose Attachment string is null or empty are skipped, so three entries
                // with one empty give a count of 2.
                _messageSentViewModel.AttachmentCount =
                    _addAttachmentsToDataHandlerViewModel.AttachmentDetailsCollection.Count(x =>
                        !string.IsNullOrEmpty(x.Attachment));
            }

            StateChangedEvent = false;
        }

        #endregion
    }
}
