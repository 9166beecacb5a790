/*
 * Composes outgoing message text, sends sent messages and their attachments to the clinical
 * system, and handles attachment, scheduling and AI-rewrite commands for the send window.
 * GetMessageText builds the body saved with a scheduled message. GetMessageTextForClinicalSystem
 * builds the longer body recorded in the clinical system. UpdateClinicalSystemInBackground runs
 * UpdateClinicalSystem inside a CSDataContext upload on the thread pool, and UpdateClinicalSystem
 * calls ProcessAttachment after a successful send and again in every catch branch. The methods
 * share _selectedTemplate, _patientMessage and MessageInputViewModel, so the template watermark
 * must be set before ProcessAttachment reads the template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TordeNia.ClinicalSystems;
using TordeNia.ClinicalSystems.Common;
using TordeNia.ClinicalSystems.Implementation.Entities;
using TordeNia.ClinicalSystems.Implementation.Observables;
using TordeNia.DataAccess;
using TordeNia.DataAccess.Attachments;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Logic.AI;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems.ConfigManager;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.CustomControls;
using TordeNia.Widget.Common.Utilities;
using TordeNia.Widget.SelfbookLink;
using TordeNia.Widget.SelfConfigManager;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase
    {
        /// <summary>
        /// Builds the body in a fixed order: an optional schedule header, the message text, the
        /// signature, the Selfbook link text when requested, then the PQ patient GUID. The whole
        /// result goes through IfIsRequiredNotLess32CharacterString a second time.
        /// </summary>
        private string GetMessageText(bool containsSelfbookLink)
        {
            // The header ends with two "\n" characters rather than Environment.NewLine, and it is
            // empty when no schedule date is set.
            var question = ScheduleDate.HasValue
                ? string.Format("GP Buddy - Administration for {0}{1}{2}", ScheduleDate.Value, "\n", "\n")
                : string.Empty;
            var result = question;

            if (containsSelfbookLink)
            {
                result += MessageInputViewModel.MessageText.IfIsRequiredNotLess32CharacterString() + MessageNarrativeTextSignature(MessageInputViewModel) + MessageSelfbookLinkText(MessageInputViewModel);
            }
            else
            {
                result += MessageInputViewModel.MessageText.IfIsRequiredNotLess32CharacterString() + MessageNarrativeTextSignature(MessageInputViewModel);
            }

            if (!string.IsNullOrWhiteSpace(MessageInputViewModel.PQPatientGUID))
            {
                result += Localization["ONLINEADVICELINKTEXTIURPQ"] + MessageInputViewModel.PQPatientGUID;
            }

            return result.IfIsRequiredNotLess32CharacterString();
        }

        /// <summary>
        /// Unlike GetMessageText, this always adds a header, and it prefixes a reply line when the
        /// message answers an earlier one.
        /// </summary>
        private string GetMessageTextForClinicalSystem(bool containsSelfbookLink)
        {
            // PQ messages get the localized PQ link text, and every other approach type gets its
            // own description.
            string pqAttachmentText = PatientMessage.ApproachType == ApproachType.PQMessage ? Localization["ONLINEADVICELINKTEXTPQ"] : PatientMessage.ApproachTypeDescription;

            string replyToText = string.Empty;
            if (!string.IsNullOrEmpty(_originalMessageId))
            {
                replyToText += Environment.NewLine + Localization["MESSAGESENTDATE"] + _originalMessageDate + Localization["OPENBROWSERTOVIEWMESSAGE"] + Environment.NewLine;
            }

            // With a date this gives a newline, then "GP Buddy - Administration for <date>
            // <approach text>", then a newline. Without a date the "for <date>" part is dropped
            // but the approach text stays.
            string header = ScheduleDate.HasValue
                ? string.Format("{0}GP Buddy - Administration for {1} {2}{3}", Environment.NewLine, ScheduleDate.Value, pqAttachmentText, Environment.NewLine)
                : string.Concat(Environment.NewLine, "GP Buddy - Administration ", pqAttachmentText, Environment.NewLine);

            var messageBody = replyToText + header;

            if (containsSelfbookLink)
            {
                messageBody += MessageInputViewModel.MessageText.IfIsRequiredNotLess32CharacterString() + MessageNarrativeTextSignature(MessageInputViewModel) + MessageSelfbookLinkText(MessageInputViewModel);
            }
            else
            {
                messageBody += MessageInputViewModel.MessageText.IfIsRequiredNotLess32CharacterString() + MessageNarrativeTextSignature(MessageInputViewModel);
            }

            if (!string.IsNullOrWhiteSpace(MessageInputViewModel.PQPatientGUID))
            {
                messageBody += Localization["ONLINEADVICELINKTEXTIURPQ"] + MessageInputViewModel.PQPatientGUID;
            }

            return messageBody.IfIsRequiredNotLess32CharacterString();
        }

        /// <summary>
        /// The upload delegate is synchronous, so it blocks on the async update with
        /// GetAwaiter().GetResult(). Task.Run keeps that blocking off the calling thread, and
        /// EmptyData stands in as the delegate's result.
        /// </summary>
        private async Task UpdateClinicalSystemInBackground(string messageId, SendMessageParameters sendMessageParameters, IEnumerable<AttachmentUploadRecord> attachments)
        {
            await Task.Run(() =>
                CSDataContext.Upload(
                    () =>
                    {
                        UpdateClinicalSystem(messageId, sendMessageParameters, attachments).GetAwaiter().GetResult();
                        return new EmptyData();
                    },
                    ClinicalSystemDataUploadStrategy.Update));
        }

        private async Task UpdateClinicalSystem(string messageId, SendMessageParameters sendMessageParameters, IEnumerable<AttachmentUploadRecord> attachments)
        {
            try
            {
                // Watermarks the template attachment with the patient message id and stores the
                // first returned item back on the template, so ProcessAttachment later reads the
                // watermarked version.
                var updatedTemplate = _fileAttachmentsHelper.AddMessageIdWatermarks(new List<DataAccess.Attachments.Attachment>() { _selectedTemplate.GetTemplateAttachment() }, _patientMessage.Id).FirstOrDefault();
                _selectedTemplate.SetTemplateAttachment(updatedTemplate);
                await TextAccessMessaging_Emis.SendMessageAsync(GetMessageTextForClinicalSystem(sendMessageParameters.ContainsSelfbookLink), _patientMessage.PatientId, _patientMessage.SentByUser, Localization["SURGERYADMINISTRATIONICHASBEENSENTTOYOUR"], true);
                await ProcessAttachment(messageId, sendMessageParameters);
            }
            catch (Exception ex) when (ex.GetType() == typeof(SpineIntegrationGetConnectionException) ||
                                                   ex.GetType() == typeof(SpineIntegrationSendMessageException) ||
                                                   ex.GetType() == typeof(InvalidOperationException))
            {
                await ProcessAttachment(messageId, sendMessageParameters);

                // Of the filtered exceptions, the user sees a warning only for the one-attachment
                // validation message.
                if (ex is InvalidOperationException && ex.Message == ValidationMessages.OnlyOneAttachmentAllowed)
                {
                    MessageBoxDisplayHelper.ShowWarning(ValidationMessages.OnlyOneAttachmentAllowed);
                }
            }
            catch (Exception ex)
            {
                // After any other failure, the error is logged and the attachments are still sent.
                Logger.Error(ex);
                await ProcessAttachment(messageId, sendMessageParameters);
            }
        }

        private async Task ProcessAttachment(string messageId, SendMessageParameters sendMessageParameters)
        {
            // Union merges the template attachment with the user's attachments and drops
            // duplicates. The template is also passed on its own, and AddTemplate decides whether
            // it is included.
            var allAttachments = AttachmentsHelper.GetUnprocessedFileAsImportableAttachment(messageId, new[] { _selectedTemplate.GetTemplateAttachment() }.Union(MessageInputViewModel.Attachments));
            await TextAccessMessaging_Emis.SendAttachmentAsync(_selectedTemplate.GetTemplateAttachment(), sendMessageParameters.AddTemplate, allAttachments, _patientMessage.PatientId);
        }

        private void MessageInputViewModel_EditAttachmentRequested(object sender, Guid e)
        {
            // Links and the PQ status are cleared before the editor opens for the attachment with
            // the given item id.
            ClearLinks(calledBy: this.GetType().Name);
            PQStatus = string.Empty;
            _attachmentSelector.Edit(e);
        }

        private void MessageInputViewModel_DeleteAttachmentRequested(object sender, Guid e)
        {
            // First throws InvalidOperationException if no attachment has the given id.
            var attachmentToDelete = MessageInputViewModel.Attachments.Where(a => a.ItemId == e).First();

            // Removing pre-recorded advice also clears the selector's PQ attachment, so both stay
            // in step.
            if (attachmentToDelete is PreRecordedResponsesAttachment)
            {
                _attachmentSelector.RemovePQAttachment();
            }

            MessageInputViewModel.RemoveAttachment(e);

            // Link state and the four link-message flags are refreshed because the remaining
            // attachments decide which message is shown.
            UpdateLinks();

            OnPropertyChanged(nameof(ShowSelfbookLinkMessage));
            OnPropertyChanged(nameof(ShowPQSelfbookLinkMessage));
            OnPropertyChanged(nameof(ShowUpdatedLinkMessage));
            OnPropertyChanged(nameof(ShowCurrentLinkMessage));
        }

        /// <summary>
        /// Shows the busy state on the current dispatcher, with a caption only when save controls
        /// are shown. It then starts the async void background work without waiting for it.
        /// </summary>
        private async void SheduleDateTimeSelectorViewModel_ScheduleButtonClicked(object sender, ScheduleMessageEventArgs e)
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                Show(CSBusyState.DateAndTimeSelectionContext, ShowScheduleSaveControls ? "Save scheduled message ..." : "");

                ExecuteScheduleButtonClickedOnBackground(_sendMessageParameters, e);
            });
        }

        /// <summary>
        /// Runs on the thread pool. Errors are only logged, and the finally block hides the busy
        /// state whether or not the save succeeded.
        /// </summary>
        private async void ExecuteScheduleButtonClickedOnBackground(SendMessageParameters sendMessageParameters, ScheduleMessageEventArgs e)
        {
            Logger.Debug("SendMessageViewModel.ExecuteScheduleButtonClickedOnBackground()");

            await Task.Run(() =>
            {
                try
                {
                    DBHelper.PopulateMessageBasics(_patientMessage, _staffMember, _patientUser.Id, 1);

                    // Scheduled messages store the plain body, without the clinical-system header
                    // or reply line.
                    _patientMessage.MessageBody = GetMessageText(ContainsSelfbookLink);
                    _patientMessage.MessageFromUser = _staffMember;
                    _patientMessage.MessageFromUserID = _staffMember.Id;
                    _patientMessage.SentByUser = _patientUser;
                    _patientMessage.SentByUserID = _patientUser.Id;

                    SaveMessageAsScheduled(_patientMessage, true);

                    ForceReloadMessageViewModels = true;

                    // The flag is cleared on the in-memory message after SaveMessageAsScheduled
                    // has been called.
                    _patientMessage.IsSentToClinicalSystem = false;

                    Notification?.Invoke(this, new NotificationEventArgs { ReloadDataForPatient = true });

                    // Window work is marshalled to the application dispatcher because this code
                    // runs on a pool thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                        DoConfirmSchedule(GetMainWindow());
                        CloseWindows(false);
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    Hide(CSBusyState.DateAndTimeSelectionContext);
                }
            });
        }

        /// <summary>
        /// OfType also counts subclasses of FileAttachment, whereas HasAttachment below matches the
        /// exact type only. An attachment of a derived type raises this count but leaves
        /// HasAttachment false.
        /// </summary>
        public int FileAttachmentCount => MessageInputViewModel.Attachments.OfType<FileAttachment>().Count();
        private bool HasAttachment => MessageInputViewModel.Attachments.Count(s => s.GetType() == typeof(FileAttachment)) > 0;
        private bool HasNHSAdvice => MessageInputViewModel.Attachments.Count(s => s.GetType() == typeof(PreRecordedResponsesAttachment)) > 0;
        private bool HasSelfbookLink => MessageInputViewModel.Attachments.Count(s => s.GetType() == typeof(SelfbookLinkAttachment)) > 0;
        /// <summary>
        /// This is false when no template is selected.
        /// </summary>
        private bool HasPQAttachedToTemplate => _selectedTemplate != null ? _selectedTemplate.AttachmentCount > 0 : false;

        /// <summary>
        /// The message text is replaced only when the response exists and has at least one choice.
        /// Otherwise the text is left as it was.
        /// </summary>
        private async Task ExecuteImproveWithAIAsync()
        {
            PQStatus = string.Empty;

            Show(CSBusyState.ImproveWithAI, "Getting response from AI");

            var messagesInput = new List<ChatCompletionMessage>
            {
                new ChatCompletionMessage() { Role = ChatCompletionMessage.RoleTypeString.System, Content = "you are receptionist in a GP surgery and you must suggest a better way to say this in less then 100 words not using any markup or quotes just the message" },
                new ChatCompletionMessage() { Role = ChatCompletionMessage.RoleTypeString.User, Content = $"{MessageInputViewModel.MessageText}" }
            };

            var response = await AIRequests.GetChatCompletionAsync(messagesInput);

            if (response != null)
            {
                if (response.choices.Count > 0)
                {
                    MessageInputViewModel.MessageText = response.choices.First().message.content;
                }
            }

            Hide(CSBusyState.ImproveWithAI);
        }

        /// <summary>
        /// Enabled only for text of 6 to 999 characters. For example, a 5-character "Hello" returns
        /// false.
        /// </summary>
        private bool CanExecuteImproveWithAI(object arg)
        {
            if (!string.IsNullOrEmpty(MessageInputViewModel.MessageText))
            {
                if (MessageInputViewModel.MessageText.Length > 5 && MessageInputViewModel.MessageText.Length < 1000)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the current file-attachment count to the selector, and clears the PQ status both
        /// before and after the file is picked.
        /// </summary>
        private void ExecuteAttachFileFromDesktop(object obj)
        {
            PQStatus = string.Empty;
            _attachmentSelector.AddFile(MessageInputViewModel.Attachments.OfType<FileAttachment>().Count());
            PQStatus = string.Empty;
        }

        private void ExecuteAttachFileFromClinicalSystem(object obj)
        {
            PQStatus = string.Empty;
            // Passes the roster patient's id, its name (empty when null) and the current
            // file-attachment count.
            _attachmentSelector.AddFileFromClinicalSystem(_patientUser.RosterPatientLink.DataContextPatient.Id, _patientUser.RosterPatientLink.DataContextPatient.FullName ?? "", MessageInputViewModel.Attachments.OfType<FileAttachment>().Count());
        }
    }
}
