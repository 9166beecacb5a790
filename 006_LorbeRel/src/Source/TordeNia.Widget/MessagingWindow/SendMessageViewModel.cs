using CefSharp;
using HtmlAgilityPack;
using Microsoft.IdentityModel.Tokens;
using TordeNia.Common;
using TordeNia.DataAccess;
using TordeNia.DataAccess.GreetingsAndSignatures;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Extensions;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Net.Security;
using System.Timers;
using System.Windows;
using Unity;
using System.Windows.Controls;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        private void ExecuteAttachLinkFromNHS(object obj) {
            // The spinner is raised before the selector call, and UpdateLinkStates clears it.
            ShowNhsSelectionButtonSpinner = true; 
            _attachmentSelector.AttachLinkFromNHS();
        }

        private void ExecuteAttachLinkFromSelfbook(object obj)
        {
            ShowSelfbookSelectLinkButtonSpinner = true;
            _attachmentSelector.AttachSelfbookLink();
        }


        private bool CanExecuteSendMessageLater(object arg) {
            // Sending later is offered only while no send is running and the sent-confirmation
            // view is not showing. The normal send rules in CanExecuteSendMessage must also pass.
            if (!IsExecutingSend && !(ContentViewModel is MessageSentViewModel) && CanExecuteSendMessage(arg)) 
                return true;
            return false;
        }

        private void MessageInputViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only MessageText changes re-raise CanImproveWithAI, so bindings on that flag refresh
            // as the text is edited.
            if (e.PropertyName == nameof(IMessageInputViewModel.MessageText)) {
                OnPropertyChanged(nameof(CanImproveWithAI));
            }

        }


        private void CreateWorkDirectory(string directory) {
            try {
                if (!Directory.Exists(directory))
                {
                    var dir = Directory.CreateDirectory(directory);
                }
            }
            catch (Exception ex) {
                _logger.Error(ex, "SendMessage CreateWorkDirectory");
                throw ex;
            }

            
        }

        private string CreateTemporaryAttachmentFolder(string directory, Guid id) {
            try
            {
                if (!Directory.Exists(directory))
                {
                    var dir = Directory.CreateDirectory(directory);
                }
                // Existing folders are reused, so a second call with the same id returns the same
                // path without error.
                if (!Directory.Exists($@"{directory}\{id}"))
                    Directory.CreateDirectory($@"{directory}\{id}");

                // For example, directory C:\work gives C:\work\{id}, with the Guid in its default
                // hyphenated form.
                return $@"{directory}\{id}";
            }
            catch (Exception ex) {
                // The failure is logged here and then rethrown, so the caller still has to handle
                // it.
                _logger.Error(ex, "SendMessage CreateTemporaryAttachmentFolder");
                throw ex;
            }
        }


        private async void StartAttachLinkFromNhs(object obj) {
            ExecuteAttachLinkFromNHS(obj);
            await Task.CompletedTask;
        }


        private async void StartAttachLinkFromSelfbook(object obj) {
            ExecuteAttachLinkFromSelfbook(obj);
            await Task.CompletedTask;
        }


        private async void StartSendMessageLater(object obj) {
            await ExecuteScheduleMessageAsync();
        }

        private bool IsAttachmentSelected(IAttachment a) {
            // An attachment counts as selected only when its Id equals the selector's current
            // AttachmentId. So at most one Id matches at a time.
            return (a.Id == _attachmentSelector.AttachmentId);
        }

        private bool IsAttachmentChecked(IAttachment a) {
            return (a.Id == _attachmentSelector.AttachmentId);
        }


        private void UpdateLinkStates()
        {
            // Both spinners are cleared together, whichever link was being attached.
            ShowNhsSelectionButtonSpinner = false; 
            ShowSelfbookSelectLinkButtonSpinner = false;
        }

        private bool IsAttachmentSendable(IAttachment s) {
            return (s.Id == _attachmentSelector.AttachmentId);
        }

        private bool IsAttachmentSendableChecked(IAttachment s) {
            return (s.Id == _attachmentSelector.AttachmentId);
        }

        /// <summary>
        /// This is the property bag that carries one message's recipient, text variants, schedule
        /// and attachments into the send or schedule path.
        /// </summary>
        public class SendMessageParameters : ISendMessageParams
        {
            public string PatientClinicalSystemId { get; set; }
            public string PatientId { get; set; }
            public IPatientDetailsViewModel Recipient { get; set; }
            public string CustomMobileNumber { get; set; }
            public string CustomEmailAddress { get; set; }
            public string PatientNameAgeGender { get; set; }
            public string MessageTextForSending { get; set; }
            public string MessageTextForDisplay { get; set; }
            public string MessageTextForPatientRecord { get; set; }
            public DateTime? ScheduledDateTime { get; set; }
            public CodedTerm AdditionalCode { get; set; }
            public string OptionalNote { get; set; }
            public string PqTemplateId { get; set; }
            public string TemplateId { get; set; }
            public bool HasAttachment { get; set; }
            public List<IAttachment> Attachments { get; set; }
            public bool HasSelfbookLink { get; set; }
            public SlotType SelfbookSlot { get; set; }
            public SelfbookAppointmentType SelfbookAppointmentType { get; set; }
            public bool DoesPhoneNumberMatch { get; set; }
            public bool DoesEmailMatch { get; set; }
            public List<int> RequestedClinicians { get; set; }
            public bool AddConversationToRecord { get; set; }

        }



    }
}
