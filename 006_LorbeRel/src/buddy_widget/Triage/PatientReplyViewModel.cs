/*
 * Backs a patient-reply dialog in the triage in-tray: it shows the patient's SMS consent, manages
 * the list of file and NHS-advice attachments, and drives the steps before a message is sent.
 * Attachment add and remove handlers raise change notifications for the enable flags that depend
 * on the list count. Sending runs data-processing confirmation, then phone-number validation, then
 * a messaging-enabled check, and only then the confirmed send. Attachments flagged for the record
 * are sent to the clinical record through the proxy agent, and the SMS consent path posts consent
 * and updates the record before closing the owning window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using DataAccess;
using Microsoft.Win32;
using TordeNia.ClinicalSystems.Emis;
using TordeNia.Common;
using TordeNia.Common.DtoObjects;
using TordeNia.Common.ExtensionMethods;
using TordeNia.DataAccess.DTOs.Triage;
using TordeNia.Messaging;
using TordeNia.RequestPersist.Triage;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ExtensionMethods;
using TordeNia.Widget.Common.ServiceAgent;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.WebBrowser;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Patient;
using RequestPersist.Triage;
using UserInterface.Windows;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        /// <summary>
        /// Maps the patient's SMS consent onto the three bound properties; a null patient, or a
        /// consent outside the three listed values, clears all three to null and empty strings.
        /// </summary>
        private void UpdateSmsConsent(PatientUpdate patient)
        {
            if (patient != null && (patient.IsSmsPermissionGrantedByPatient ?? false))
            {
                SmsConsent = ClinicalSystemConsent.UnknownDueToAutosettings;
            }

            switch (patient?.PatientsSmsConsent)
            {
                case ClinicalSystemConsent.Refused:
                    SmsConsent = ClinicalSystemConsent.Refused;
                    SmsConsentText = Resources.SmsPreferenceRefusedText;
                    SmsConsentExplanation = Resources.SmsPreferenceRefusedExpl;
                    break;
                case ClinicalSystemConsent.Granted:
                    SmsConsent = ClinicalSystemConsent.Granted;
                    SmsConsentText = Resources.SmsPreferenceGrantedText;
                    SmsConsentExplanation = Resources.SmsPreferenceGrantedExpl;
                    break;
                case ClinicalSystemConsent.UnknownDueToAutosettings:
                    SmsConsent = ClinicalSystemConsent.UnknownDueToAutosettings;
                    SmsConsentText = Resources.SmsPreferenceUnknownText;
                    SmsConsentExplanation = Resources.SmsPreferenceSettingNotKnownExpl;
                    break;
                default:
                    SmsConsent = null;
                    SmsConsentText = string.Empty;
                    SmsConsentExplanation = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Consent shown in the dialog; only UpdateSmsConsent assigns it, and SetProperty raises
        /// the change notification.
        /// </summary>
        public ClinicalSystemConsent? SmsConsent
        {
            get { return _smsConsent; }
            private set { SetProperty(ref _smsConsent, value, nameof(SmsConsent)); }
        }

        public string SmsConsentText {
            get => _smsConsentText;
            private set { SetProperty(ref _smsConsentText, value, nameof(SmsConsentText)); }
        }

        public string SmsConsentExplanation {
            get => _smsConsentExplanation;
            private set { SetProperty(ref _smsConsentExplanation, value, nameof(SmsConsentExplanation)); }
        }

        /// <summary>
        /// Keeps the attachment selector's owner window in step with this view model, so dialogs it
        /// opens are owned by the same window.
        /// </summary>
        public override Window OwningWindow
        {
            get { return base.OwningWindow; }
            set
            {
                base.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
            }
        }

        /// <summary>
        /// Mirrors the clinical system's two-way SMS setting, read fresh on each access.
        /// </summary>
        public bool IsReplyCheckBoxEnabled => ClinicalSystem.IsTwoWaySmsEnabled ? true : false;

        /// <summary>
        /// Every assignment, even of an unchanged value, also calls DeleteQuestionnaireAttachment
        /// after the property is stored.
        /// </summary>
        public bool IsPatientAllowedToReply
        {
            get { return _isPatientAllowedToReply; }
            set
            {
                SetProperty(ref _isPatientAllowedToReply, value, nameof(IsPatientAllowedToReply));
                DeleteQuestionnaireAttachment();
            } 
        }

        /// <summary>
        /// Counts only entries whose exact type is FileAttachment, so NHS advice links never count;
        /// with 49 files the button stays enabled, and at 50 it is disabled.
        /// </summary>
        public bool IsAttachmentButtonEnabled => Attachments.Count(s => s.GetType() == typeof(FileAttachment)) < 50;

        /// <summary>
        /// Follows the file-attachment limit, so adding advice links is also blocked once 50 files
        /// are attached.
        /// </summary>
        public bool IsNHSAdviceAttachmentButtonEnabled => IsAttachmentButtonEnabled ? true : false;

        /// <summary>
        /// Read through _buddyState on every access rather than cached here.
        /// </summary>
        protected IClinicalSystemAdapter ClinicalSystem => _buddyState.ClinicalSystem;

        /// <summary>
        /// Stores whether the clinical system supports full message validation;
        /// EnsureConnectMessagingEnabled reads this field to choose how much error detail to show,
        /// and it holds its earlier value until the await completes.
        /// </summary>
        private async void LoadData()
        {
            _useFullMessageValidation = await ClinicalSystem.SupportsFullMessageValidation();
        }

        /// <summary>
        /// Runs after the selector picks a file; the name is compared in its display form, so two
        /// paths that share a display name count as the same name.
        /// </summary>
        private void AttachmentUploadViewModel_AttachmentChanged(object sender, EventArgs e)
        {
            var filename = FileAttachment.GetDisplayFileName(_attachmentSelector.Filename);

            // When three or more attachments already carry that display name, the new file is
            // refused and the list is left unchanged.
            if (Attachments.OfType<FileAttachment>().Where(attachment => attachment.FileName == filename).Count() > 2)
            {
                var dResult = _userConfirmationProvider.ShowConfirmationAsync(this,
                    Resources.UnableToSelect3AttachmentOfSameName, Resources.AttachmentHandlingError);
                // Send is re-enabled on the refusal path too, so the dialog does not stay locked
                // after a rejected pick.
                _isDisabled = false;
                OnPropertyChanged(nameof(IsSendEnabled));
                return;
            }
            _isDisabled = false;
            Attachments.Add(new FileAttachment(_attachmentSelector));
            OnPropertyChanged(nameof(IsSendEnabled));
            OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
            OnPropertyChanged(nameof(IsNHSAdviceAttachmentButtonEnabled));
        }

        /// <summary>
        /// Adds the advice link chosen in the selector without any duplicate-name check.
        /// </summary>
        private void AttachmentUploadViewModel_NHSAdviceAttachmentChanged(object sender, EventArgs e)
        {
            _isDisabled = false;

            Attachments.Add(new NHSAdviceAttachment(_attachmentSelector));
            OnPropertyChanged(nameof(IsSendEnabled));
            OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
            OnPropertyChanged(nameof(IsNHSAdviceAttachmentButtonEnabled));
        }

        /// <summary>
        /// The command parameter's string form is parsed as an attachment Id; non-numeric
        /// parameters do nothing, and First throws when no attachment has that Id.
        /// </summary>
        private void ExecuteDeleteAttachment(object obj)
        {
            if (int.TryParse(obj.ToString(), out var parsedId))
            {
                var attachment = Attachments.Where(s => s.Id == parsedId).First();
                Attachments.Remove(attachment);
                OnPropertyChanged(nameof(Attachments));
                OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
                OnPropertyChanged(nameof(IsNHSAdviceAttachmentButtonEnabled));
                OnPropertyChanged(nameof(IsSendEnabled));
                DeleteQuestionnaireAttachment();
            }
        }

        /// <summary>
        /// Only NHS advice attachments can be previewed; their internal URL is turned into an
        /// external one for the current endpoints and opened in the default handler, while file
        /// attachments and unknown Ids are ignored.
        /// </summary>
        private void ExecutePreviewAttachment(object obj)
        {
            if (int.TryParse(obj.ToString(), out var parsedId))
            {
                var attachment = Attachments.Where(s => s.Id == parsedId).FirstOrDefault();
                if (attachment != null && attachment.GetType() == typeof(NHSAdviceAttachment))
                {
                    var nhsAdviceAttachment = (NHSAdviceAttachment)attachment;
                    Process.Start(Utils.GetExternalUrl(nhsAdviceAttachment.InternalUrl, _endPoints));
                }
            }
        }

        /// <summary>
        /// Needs patient data only when the clinical system requires registration, and at least one
        /// of send or save-to-record must be enabled.
        /// </summary>
        private bool CanSaveAttachmentsToPatientRecord() => (!ClinicalSystem.RequiresPatientRegistration ||
            _patientDetailsSource?.PatientData != null) &&
            (IsSendEnabled || IsSaveToRecordEnabled);

        /// <summary>
        /// Attachments are saved to the record first, and the confirmed send follows only if
        /// sending is still enabled afterwards.
        /// </summary>
        private async void ExecuteSaveAttachmentsToPatientRecord(object obj)
        {
            await SaveToPatientRecord();

            if (IsSendEnabled)
                await ExecuteConfirmSendAsync();
        }

        /// <summary>
        /// Walks the attachments flagged for the record and starts one save call per attachment;
        /// the calls run together and are awaited at the end with Task.WhenAll.
        /// </summary>
        private async Task SaveToPatientRecord()
        {
            _isDisabled = false;

            var saveToPatientRecordTasks = new List<Task>();

            foreach (var attachment in Attachments.Where(a => a.SaveToPatientRecord))
            {
                var filename = attachment.FileName;

                // Advice attachments go to the record as education links tagged with the case's
                // integration id, not as documents.
                if (attachment.AttachmentSource == AttachmentSource.NHSOnlineAdvice)
                {
                    filename = ((NHSAdviceAttachment)attachment).InternalUrl.OriginalString;
                    saveToPatientRecordTasks.Add(EmisProxyServiceAgentFactory.Create(ClinicalSystem)
                        .SendLinkToRecord(new DtoOnlineLinksToRecord
                        {
                            Description = ((NHSAdviceAttachment)attachment).Title,
                            URL = ((NHSAdviceAttachment)attachment).InternalUrl,
                            Type = OnlineCaseType.Education,
                            MessageId = OnlineIntegration.ConvertTextToOnlineIntegrationId(CaseID),
                            EndPoint = _endPoints.CurrentEndPoint
                        }));
                }
                else
                {
                    var fileAttachment = attachment as FileAttachment;

                    var clinicalSystem = _buddyState.ClinicalSystem;
                    // Files that came from the NHS App are first downloaded and written into the
                    // offline attachments folder, so the document call can use the downloaded
                    // file's name; each download is awaited inside the loop, one after another.
                    if (fileAttachment.OriginalFootprint == EventSource.eSourceNHSApp)
                    {
                        var response = await EmisProxyServiceAgentFactory.Create(clinicalSystem).DownloadAttachmentForRecord(fileAttachment.OriginalId,
                                                                                                                              fileAttachment.FileName,
                                                                                                                              _endPoints.CurrentEndPoint);

                        if (response.Success)
                        {
                            var attachmentsFolder = Utils.GetOfflineMessageAttachmentsPath(_endPoints.CurrentEndPoint);
                            var targetPath = Path.Combine(attachmentsFolder, response.AttachmentFileName);

                            // The file is written only when its combined path stays inside the
                            // attachments folder; if it does not, or the download fails, the
                            // original file name is sent instead.
                            if (IsPathInsideFolder(attachmentsFolder, targetPath))
                            {
                                File.WriteAllBytes(targetPath, response.Content);

                                filename = response.AttachmentFileName;
                            }
                        }
                    }

                    // Every non-advice attachment is sent as a document for the case, whether or
                    // not a download happened.
                    saveToPatientRecordTasks.Add(EmisProxyServiceAgentFactory.Create(clinicalSystem)
                        .SendDocumentToRecord(CaseID, filename));
                }
            }

            await Task.WhenAll(saveToPatientRecordTasks);
        }

        /// <summary>
        /// Normalises both paths before a case-insensitive prefix test; the trailing separator
        /// stops a folder such as C:\Att from matching C:\Attach\x, and GetFullPath turns
        /// C:\Att\..\y into C:\y, which then fails the test. An empty folder is treated as the
        /// current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            var folderFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        protected async Task<bool> EnsureConnectMessagingEnabled()
        {
            // Messaging counts as enabled only when the patient data is DetailedPatientDetails
            // with MessagesBlocked exactly false; null data or a null flag falls through to the
            // error state.
            var patientDetails = _patientDetailsSource?.GetPatientData();
            if (patientDetails is DetailedPatientDetails && patientDetails?.MessagesBlocked == false)
                return true;

            // Both branches disable Send and flag the notification error, but only under full
            // validation is a message set naming the patient and the reason messaging is disabled;
            // in either case the method returns false.
            if (_useFullMessageValidation)
            {
                SendButtonIsEnabled = false;
                IsDisabled = false;
                IsTriageNotificationError = true;
                TriageNotificationErrorMessage = Resources.PatientMessagingDisabledMessageV2(patientDetails?.Name,
                    patientDetails?.DisabledMessagingReason);
            }
            else
            {
                SendButtonIsEnabled = false;
                IsDisabled = false;
                IsTriageNotificationError = true;
            }

            return false;

            return await _userConfirmationProvider.ShowConfirmationAsync(OwningWindow,
                patientDetails is IPatientPreferredContactMethodDetails details &&
                details.TriageConnectPreferPhone
                ? Resources.AreYouSureYouWantToContactPatientByPhone(patientDetails.Name)
                : Resources.AreYouSureYouWantToContactPatientBySms(patientDetails.Name)
            );       
        }

        /// <summary>
        /// Locks the dialog, then runs each gate in order; any gate that fails unlocks the dialog
        /// and stops before the send.
        /// </summary>
        private async void CheckMessageAndSend()
        {
            IsDisabled = true;

            if (!await ConfirmDataProcessing)
            {
                IsDisabled = false;
                return;
            }

            var validatedWithPhoneNumberUpdated =
                await _patientDetailsSource.GetPatientData().EnsurePhoneNumbersValidation(_endPoints);

            // EnsurePhoneNumbersValidation has three outcomes: null closes the window, false keeps
            // the dialog open for correction, and true continues to the messaging check.
            if (validatedWithPhoneNumberUpdated == (bool?)null)
            {
                IsDisabled = false;
                OwningWindow.Close();
                return;
            }

            if (!validatedWithPhoneNumberUpdated.Value)
            {
                IsDisabled = false;
                return;
            }

            if (!await EnsureConnectMessagingEnabled())
            {
                IsDisabled = false;
                return;
            }

            await ExecuteConfirmSendAsync();
        }

        /// <summary>
        /// When no Connect SMS consent exists yet, the Connect consent flow runs; otherwise the
        /// clinical-system consent is changed, and the window closes with a true result before
        /// listeners are told of the new primary messaging consent.
        /// </summary>
        private async void ExecuteConfirmChangePatientSmsAsync(object obj)
        {
            IsDisabled = true;

            if (await ConnectPatientSmsNoConsentExists)
            {
                await ConfirmConnectSmsConsentAsync();
            }
            else
            {
                await ConfirmChangePatientSmsConsentAsync();

                DialogResult = true;
                OwningWindow.Close();

                ApplicationConfiguration.ApplicationDataService.OnPrimaryMessagingConsentChanged(_patientDetailsSource.PatientData,
                        ConnectPreferredSmsNumber);
            }

            IsDisabled = false;
        }

        private async Task ConfirmConnectSmsConsentAsync()
        {
            ExecutionResult result = null;

            // Only in HCP user email-address mode is consent posted to Connect, with granted
            // meaning not refused and each organisation's national code falling back to its order
            // communication method code; in any other mode this step counts as success.
            if (CacheRepository.Instance.CurrentSettings.IsHcpUserEmailAddressMode)
            {
                result = await new PatientConnectServiceAgent().PostPatientConsentAsync(PatientId,
                        new PatientConnectConsentRecord(!IsPatientSmsRefused(), ConnectPreferredSmsNumber,
                            HcpOrgNatCodes.Select(x => x.NationalCode ?? x.OrderCommunicationMethodCode).ToArray()),
                        (s, e) => ProgressPercentage = e.ProgressPercentage);
            }
            else
            {
                result = new ExecutionResult(ExecutionState.Success);
            }

            if (result.Successful)
            {
                // The record receives the refused or permitted code, and the acting name is the
                // namespace-qualified type name for the Emis endpoint, giving
                // TordeNia.Widget.InTray.Triage.PatientReplyViewModel here, or the current user
                // name for any other endpoint.
                result = new PatientConnectServiceAgent().UpdateRecordSmsInformation(PatientId, IsPatientSmsRefused() ? SmsRefusedCode : SmsPermittedCode, "Clinical System Refusal",
            _endPoints.CurrentEndPoint.Equals(EndPoint.Emis) ? $"SMS Refusal Set From {this.GetType().Namespace}.{this.GetType().Name}" :
                  _buddyState.CurrentUser.UserName);
            }

            if (result.Successful)
            {
                var patientDetails = _patientDetailsSource?.PatientData;
                if (_patientDetailsSource != null)
                {
                    // Copying the current consent and reason into the Original fields, then
                    // storing the patient back, makes the saved values the new baseline for later
                    // comparisons.
                    if (patientDetails is PatientUpdate pu)
                    {
                        pu.OriginalPatientsSmsConsent = pu.SmsConsent;
                        pu.OriginalSmsConsentReason = pu.SmsConsentReason;
                        _patientDetailsSource.SetPatientData(pu);
                    }
                }
                DialogResult = true;
                OwningWindow.Close();

                ApplicationConfiguration.ApplicationDataService.OnPrimaryMessagingConsentChanged(patientDetails,
                    ConnectPreferredSmsNumber);
            }
            else
            {
                // Any failed step shows a service-error dialog without awaiting it, and the window
                // stays open.
                _userConfirmationProvider.ShowConfirmationAsync(this, Resources.Error_attachmentUploadFailableServiceError, Resources.AttachmentHandlingError);
            }
        }
    }
}
