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
            ShowNhsSelectionButtonSpinner = true; 
            _attachmentSelector.SelectLink();
        }

        private void ExecuteAttachLinkFromSelfbook(object obj)
        {
            ShowSelfbookSelectLinkButtonSpinner = true;
            _attachmentSelector.SelectSelfbookLink();
        }


        private bool CanExecuteSendMessageLater(object arg) {
            if (!IsSending && !WasSentSuccessfully && NotificationDateTime != null) 
                return true;
            return false;
        }

        private void MessageInputViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(IsSelectedUserAnAdmin)) {
                MessageInputViewModel.FillUserDropList();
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
                _logger.ErrorAndStackTrace(ex, "SendMessage", "CreateWorkDirectory");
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
                if (!Directory.Exists($@"{directory}\{id}"))
                    Directory.CreateDirectory($@"{directory}\{id}");

                return $@"{directory}\{id}";
            }
            catch (Exception ex) {
                _logger.ErrorAndStackTrace(ex, "SendMessage", "CreateTemporaryAttachmentFolder");
                throw ex;
            }
        }


        private async void StartAttachLinkFromNhs(object obj) {
            await AttachLinkFromNhsAsync();
        }


        private async void StartAttachLinkFromSelfbook(object obj) {
            await AttachLinkFromSelfbookAsync();
        }


        private async void StartSendMessageLater(object obj) {
            await SendMessageLaterAsync();
        }

        private bool IsAttachmentSelected(IAttachment a) {
            return (a.ExternalDocumentCategory == _attachmentSelector.AttachmentSelectLinkReportId);
        }

        private bool IsAttachmentChecked(IAttachment a) {
            return (a.ExternalDocumentCategory == _attachmentSelector.AttachmentSelectLinkReportId);
        }


        private void UpdateLinkStates()
        {
            ShowNhsSelectionButtonSpinner = false; 
            ShowSelfbookSelectLinkButtonSpinner = false;
        }

        private bool IsAttachmentSendable(IAttachment s) {
            return (s.ExternalDocumentCategory == _attachmentSelector.AttachmentSelectLinkReportId);
        }

        private bool IsAttachmentSendableChecked(IAttachment s) {
            return (s.ExternalDocumentCategory == _attachmentSelector.AttachmentSelectLinkReportId);
        }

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

        }



    }
}
