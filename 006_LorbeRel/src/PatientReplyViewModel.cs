/*
 * Composes and sends a triage patient reply, and manages the attachments and warnings that go with
 * it. ExecuteSendPatientReplyAsync collects the messages, builds a ProcessMessageRequestInfo and
 * awaits it, then reports the outcome through the broadcasting hub. The attach commands disable
 * input and revalidate before opening the attachment selector, and its window-closed handler turns
 * input back on. The text setters and AddAttachment trigger revalidation, which feeds
 * HasInputError and so the send and confirm command guards. The TryAdd methods append RichText
 * entries to Warnings based on the request's consent, patient lookup and attachment state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.DataAccess.talnoVikApi;
using TordeNia.ClinicalSystems.Common;
using TordeNia.DataAccess;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray.GpProxyGui;
using TordeNia.Widget.InTray.Images;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.MessagingWindow;
using Unity;

#pragma warning disable CS4014

namespace TordeNia.Widget.InTray.Triage;

public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
{
    /// <summary>
    /// Drops seconds and compares the clock time against the configured start and end. Because it
    /// uses OR, the window can wrap past midnight. With a start of 18:30 and an end of 08:00, 19:00
    /// and 07:59 are out of hours, while 12:00, 18:30 exactly and 08:00 exactly are not. With no
    /// argument, the current time from _timeProvider is used.
    /// </summary>
    protected bool IsMesageTimeOutOfHours(DateTime? messageTime = null)
    {
        var timeOfMessageClockTime = messageTime.HasValue ? new TimeSpan(messageTime.Value.Hour, messageTime.Value.Minute, 0) : new TimeSpan(_timeProvider.Now.Hour, _timeProvider.Now.Minute, 0);

        return timeOfMessageClockTime > _settingsProvider.OutOfHoursStartTime || timeOfMessageClockTime < _settingsProvider.OutOfHoursEndTime;
    }

    private bool CanExecuteConfirmSend()
    {
        // The confirm path is available when out of hours or when input has an error, whereas the
        // direct send needs no input error.
        return OutOfHours || HasInputError;
    }

    private async Task ExecuteSendPatientReplyAsync()
    {
        var messagesList = CollectMessages();

        // If no messages are collected, nothing is sent and nothing is broadcast.
        if (messagesList.Count > 0)
        {
            // Null message bodies are dropped and only non-empty attachment arrays are kept, so
            // the two lists are built independently.
            var replyMessages = (from message in messagesList where message.Message != null select message.Message).ToList();
            var attachments = (from message in messagesList where message.Attachments is { Length: > 0 } select message.Attachments).ToList();
            var request = new ProcessMessageRequestInfo(_endPoints.TriageProcessMessageEndpoint,
                replyMessages,
                attachments,
                PatientConversationId,
                PickupConversationId);
            // The start time is taken before folder creation and the request, so the reported
            // duration covers both.
            DateTime startDateTime = DateTime.Now;
            // The attachment folder name comes from the pickup conversation id and is set before
            // the request is awaited.
            PatientAttachmentFolder = PatientReplyAttachmentFolderHelper.CreatePatientAttachmentFolderName(request.PickupConversationId);
            var result = await request.ProcessAsync(_endPoints);
            _logger.Log($"Sending patient reply to {_endPoints.TriageProcessMessageEndpoint}.");
            // Only an Ok result counts as success; any other value produces the warning branch.
            if (result.RequestResult.Result == RequestResultValue.Ok)
            {
                var timeTaken = DateTime.Now.Subtract(startDateTime);
                // Hides the messaging window for the pickup conversation and selects its Messages
                // tab.
                _messageBroadcastingHub.Broadcast(new WillHideMessagingWindowMessage
                {
                    ConversationId = PickupConversationId,
                    SelectedTabIndex = (int)MessagingWindowViewModel.TabName.Messages
                });
                // The notice stays up for the elapsed time plus half a second. The duration text
                // shows the seconds component and tenths, so 2.345s elapsed shows as "2.3s".
                var successMessage = new InfoMessage
                {
                    TimerBarType = TimerBarType.Informational,
                    DisplayTimeInSeconds = timeTaken + TimeSpan.FromSeconds(0.5)
                }.AppendPart(new BoldTextPart("Patient reply sent successfully"))
                 .AppendText(" (")
                 .AppendPart(new BoldTextPart($"{PatientNameAndIdDescription}"))
                 .AppendText(") in ")
                 .AppendPart(new BoldTextPart($"{timeTaken.Seconds}.{timeTaken.Milliseconds / 100}s"))
                 .AppendText(".");
                _messageBroadcastingHub.Broadcast(successMessage);
                // The replied-to notice uses the patient conversation id, while the hide request
                // above uses the pickup conversation id.
                _messageBroadcastingHub.Broadcast(new ConversationRepliedToMessage(PatientConversationId));
            }
            else
            {
                var warningMessage = new InfoMessage { TimerBarType = TimerBarType.Warning };
                warningMessage.AppendPart(new BoldTextPart("Failed to respond to " + PatientNameAndIdDescription))
                              .AppendText("\n");

                if (result.RequestResult.FailureReason != null)
                {
                    // Newlines in the reason become spaces so it shows as one run of text, while
                    // the log keeps the reason unchanged.
                    warningMessage.AppendText("\r\n")
                                  .AppendText(result.RequestResult.FailureReason.Replace('\n', ' '));
                    _logger.Log("Patient reply send error message [" + result.RequestResult.FailureReason + "]");
                }
                _messageBroadcastingHub.Broadcast(warningMessage);
            }
        }
    }

    private bool CanExecuteSendPatientReply()
    {
        return !HasInputError;
    }

    private async Task ExecuteCancelSaveAttachmentsCommand()
    {
        // Clears the attachments without running any revalidation.
        PatientReplyAttachments.Clear();
    }

    private async Task ExecuteCancelEditCommand()
    {
        // Asks for the patient reply editable of this conversation to be replaced, which discards
        // the current edit.
        _messageBroadcastingHub.Broadcast(new UpdateModelForNewEditableMessageTask
        {
            ConversationId = PatientConversationId,
            EditableType = EditableType.PatientReply,
            IsToBeReplaced = true
        });
    }

    private void ExecuteAttachFileFromDesktop(object obj)
    {
        // Input is disabled and revalidated before the selector opens;
        // AttachmentSelector_AttachmentWindowClosed clears the flag again.
        _isDisabled = true;
        ValidateTextInput();

        _attachmentSelector.AttachFromDesktop(PatientReplyAttachmentFolder, PickupReason);
    }

    private void ExecuteAttachFileFromClinicalSystem(object obj)
    {
        _isDisabled = true;
        ValidateTextInput();

        // Both the imaging URL and the medical record URL are built from the patient's clinical
        // system id via the current clinical system.
        _attachmentSelector.AttachFromClinicalSystem(
            PatientReplyAttachmentFolder,
            _clinicalSystemProvider.Get().ImagingRecordProvider.BuddyImagingRecordParser.ToBuddyUrl(Patient.ClinicalSystemPatientId.ToString()),
            _clinicalSystemProvider.Get().GetMedicalRecordUrl(Patient.ClinicalSystemPatientId),
            PatientConversationId,
            PickupConversationId);
    }

    private void ExecuteAttachLinkFromNHS(object obj)
    {
        _isDisabled = true;
        ValidateTextInput();

        _attachmentSelector.LinkFromNhsApp(PatientReplyAttachmentFolder);
    }

    private void AddAttachment(IAttachment attachment)
    {
        // After adding, it revalidates the attachments, PatientText and FullText, then the whole
        // input, so the error state reflects the new attachment.
        PatientReplyAttachments.Add(attachment);
        ValidateTextInput(nameof(PatientReplyAttachments));
        ValidateTextInput(nameof(PatientText));
        ValidateTextInput(nameof(FullText));
        ValidateInput();
    }

    private void AttachmentSelector_AttachmentWindowClosed(object sender, EventArgs e)
    {
        _isDisabled = false;
        ValidateTextInput();
    }

    public bool HasInputError
    {
        get
        {
            return _hasInputError;
        }

        private set
        {
            // Raises a change notification so bound commands and views can react to the new error
            // state.
            this.SetProperty<bool>(ref this._hasInputError, value, "HasInputError");
        }
    }

    public string PatientReplyText
    {
        get => _patientReplyText;
        set
        {
            // Each edit stores the text first and then revalidates both the text and the whole
            // input.
            SetProperty(ref _patientReplyText, value);
            ValidateTextInput();
            ValidateInput();
        }
    }

    public string InputStatus
    {
        get
        {
            return _inputStatus;
        }

        private set
        {
            this.SetProperty<string>(ref this._inputStatus, value, "InputStatus");
        }
    }

    public string Appendix
    {
        get
        {
            // Precedence: out of hours and unescorted together give the combined appendix, out of
            // hours alone gives MessageAppendix, unescorted alone gives UnescortedAppendix, and
            // neither gives null.
            if (OutOfHours && IsUnescorted)
            {
                return _messageAppendixTemplates.OutOfHoursUnescortedAppendix;
            }

            if (OutOfHours)
            {
                return _messageAppendixTemplates.MessageAppendix;
            }

            if (IsUnescorted)
            {
                return _messageAppendixTemplates.UnescortedAppendix;
            }

            return null;
        }
    }

    /// <summary>
    /// The newline separator is added only for a non-empty appendix, so "Hi" with an empty
    /// AppendixText stays "Hi".
    /// </summary>
    public string FullText => PatientText + (string.IsNullOrEmpty(AppendixText) ? string.Empty : "\n" + AppendixText);

    private string ProcessConditions(IEnumerable<IAttachment> attachments)
    {
        // Matches the exact type, so subclasses of NhsAdviceAttachment are not picked up.
        var filePaths = attachments.Where(s => s.GetType() == typeof(NhsAdviceAttachment));
        if (filePaths.Count() > 0)
        {
            // Only the first NHS advice attachment's cleaned path is used, prefixed with a
            // newline; if there is none, an empty string is returned.
            var ids = filePaths.Select(s => CleanPathString(((NhsAdviceAttachment)s).AttachmentFilePath, _endPoints)).First();
            return "\n" + ids;
        }

        return string.Empty;
    }

    public ObservableCollection<RichText> Warnings { get; set; }
    /// <summary>
    /// Appends to Warnings without clearing it; the {0} placeholder in each Text is filled from
    /// Arguments.
    /// </summary>
    private void TryAddConsentMessage(ProcessMessageRequestInfo request)
    {
        if (!request.HasConsent)
        {
            Warnings.Add(new RichText
            {
                Text = "Full consent not given for this conversation.\n{0}",
                Arguments = new[] { "Patient lookup processing not performed. Use menu to give consent to retry." }
            });
        }
    }

    private void TryAddPhoneMessage(bool doesPhoneNumberMatch)
    {
        if (!doesPhoneNumberMatch)
        {
            // Added only when the consultation phone number does not match, naming the current
            // buddy state.
            Warnings.Add(new RichText
            {
                Text = "The phone number for this triage telephone consultation does not match the patient's contact details. {0} will not attempt to match the patient.",
                Arguments = new[] { _buddyState.ToString() }
            });
        }
    }

    private void TryAddPatientSystemMessage(ProcessMessageRequestInfo request)
    {
        var patientIdResponse = request.PatientIdResponse;
        // This check is independent of the not-found check below, so both warnings can be added
        // for one request.
        if (!patientIdResponse.IsSuccess)
        {
            Warnings.Add(new RichText
            {
                Text = "Unable to reach the patient system or patient search not initiated. {0} will not attempt the patient search.",
                Arguments = new[] { _buddyState.ToString() }
            });
        }

        if (!IsPatientFound)
        {
            // The not-found warning is skipped when the buddy state is Disabled.
            if (_buddyState.State != BuddyState.Disabled)
            {
                Warnings.Add(new RichText
                {
                    Text = "The patient could not be found in your surgery and so you may have to find the patient manually in Clinical System.",
                    Arguments = new[] { _buddyState.ToString() }
                });
            }
        }
    }

    private void TryAddAttachmentMessage(ProcessMessageRequestInfo request)
    {
        // Warns that request attachments go to the clinical system but may not reach the patient's
        // LHR.
        if (request.HasAttachment)
        {
            Warnings.Add(new RichText
            {
                Text = $"You have attachments on this triage conversation that will be added to the clinical system but potentially not the patient's LHR."
            });
        }
    }
}
