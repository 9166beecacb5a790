/*
 * Sends a practice's reply to a patient and prepares the view model for a new notification. Send
 * builds one reply string from the reply parts, attachment names and staff details. It passes that
 * string and the attachment contents to the orchestrator, hides the previously received panels,
 * notifies the doctor and raises replyCompleted. DoNotificationTask resets the messages and
 * identifiers, then hides the message panels. Only when the selected patient matches the given
 * patient id does it also clear the waiting flag and call Load, which caches the practice's
 * message appendix templates.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TordeNia.ClinicalSystems.Illusion;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.Extensions;
using TordeNia.Common.Log;
using TordeNia.Common.RuleEngine;
using TordeNia.DataAccess.Util;
using TordeNia.Widget.Api.Triage;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Enum;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Description;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessagingWindow;

namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    /// Used to display and reply to patient messages.
    /// </summary>
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        /// <summary>
        /// Send the practice's reply.
        /// </summary>
        public async Task Send()
        {
            // Any exception from building, sending or notifying is logged and swallowed, so an
            // awaiting caller always completes normally, and replyCompleted is not raised if the
            // failure comes before it.
            try
            {
                // This is a lazy filter, so each Count and Select below enumerates Replies again.
                var fileAttachments = Replies.OfType<FileAttachment>();
                // The two flags tell whether more than one reply part is non-null and whether
                // there is more than one attachment; for attachments named a.pdf and b.png the
                // last argument is "a.pdf,b.png".
                string replyText = ReplyToPatient.Combine(ReplyToPatient.CountNonNull() > 1, 
                    fileAttachments.Count() > 1, DuplicatesFound, PatientDidNotReply, StaffMemberDoctor,
                    Role, string.Join(",", fileAttachments.Select(s => s.Name)));
                
                // The contents list comes from the same filter as the names, so it keeps the same
                // order as the joined names.
                await _orchestrator.Reply(Id, replyText, InstanceGuid, fileAttachments.Select(s => s.Contents).ToList());

                // The branches differ only in ShowMessageToSendAttachments, which is cleared only
                // when there are zero or one attachments; both then notify the doctor before
                // raising replyCompleted.
                if (fileAttachments.Count() > 1)
                {
                    ShowPreviouslyReceivedToSender = false;
                    ShowPreviouslyReceivedToTemplate = false;
                    ShowPreviouslyReceivedToMessageToSend = false;
                    ShowReceivedMessageToSenderAttachment = false;
                    ShowReceivedMessageToTemplateAttachment = false;

                    await SendNotificationToDoctor();
                    replyCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    ShowPreviouslyReceivedToSender = false;
                    ShowPreviouslyReceivedToTemplate = false;
                    ShowPreviouslyReceivedToMessageToSend = false;
                    ShowReceivedMessageToSenderAttachment = false;
                    ShowReceivedMessageToTemplateAttachment = false;
                    ShowMessageToSendAttachments = false;

                    await SendNotificationToDoctor();
                    replyCompleted?.Invoke(this, EventArgs.Empty);
                }
                
                // This runs after either branch, so the template attachment flag cleared above is
                // turned back on for the next reply.
                ReplyToSender = string.Empty;
                ShowReceivedMessageToTemplateAttachment = true;
            }
            catch(Exception e)
            {
                Log.Exception("The reply to the patient could not be sent successfully", e);
            }
        }
        
        /// <summary>
        /// Resets the display texts and duration, then stores the new identifiers before the
        /// patient check, so the comparison below uses the patientId passed in here.
        /// </summary>
        private async void DoNotificationTask(string mobileNumber, string clinicalSystemId, string patientId, string triageId)
        {
            Replies.Clear();
            ErrorMessage = string.Empty;
            FailedLabel = Str.Common_Failed;
            NotificationSentOk = Str.Common_Success;
            WaitingMessage = Str.Common_Waiting;
            OutOfHoursText = Str.Priority_outOfHours;
            Duration = new TimeSpan();
            
            // The number is stored in the form returned by AsUkMobileNumber, not as received.
            MobileNumber = mobileNumber.AsUkMobileNumber();
            ClinicalSystemId = clinicalSystemId;
            PatientId = patientId;
            TriageId = triageId;
            
            CanReply = true;
            
            // Every branch hides the same seven panels; the branches differ only in whether the
            // patient-waiting update and Load run.
            if (_buddyState.IsPatientSelected)
            {
                // A null patient is checked first, so PatientId is never read from a null object.
                if (_buddyState.Patient == null)
                {
                    ShowReceivedMessage = false;
                    ShowPreviouslyReceivedToSender = false;
                    ShowPreviouslyReceivedToMessageToSend = false;
                    ShowPreviouslyReceivedToTemplate = false;
                    ShowReceivedMessageToSenderAttachment = false;
                    ShowMessageToSendAttachments = false;
                    ShowMessageToSendAttachment = false;
                }
                else if (!string.Equals(_buddyState.Patient.PatientId, PatientId))
                {
                    ShowReceivedMessage = false;
                    ShowPreviouslyReceivedToSender = false;
                    ShowPreviouslyReceivedToMessageToSend = false;
                    ShowPreviouslyReceivedToTemplate = false;
                    ShowReceivedMessageToSenderAttachment = false;
                    ShowMessageToSendAttachments = false;
                    ShowMessageToSendAttachment = false;
                }
                else
                {
                    ShowReceivedMessage = false;
                    ShowPreviouslyReceivedToSender = false;
                    ShowPreviouslyReceivedToTemplate = false;
                    ShowPreviouslyReceivedToMessageToSend = false;
                    ShowReceivedMessageToSenderAttachment = false;
                    ShowMessageToSendAttachments = false;
                    ShowMessageToSendAttachment = false;

                    // This runs only when the selected patient's id equals the given one, using
                    // string.Equals, which is ordinal and case-sensitive; Load runs after the
                    // waiting flag is cleared.
                    await _patientDetailsSource.PatientWaiting(false);
                    Load();
                }
            }
            else if (_buddyState.State == BuddyState.Called)
            {
                ShowReceivedMessage = false;
                ShowPreviouslyReceivedToSender = false;
                ShowPreviouslyReceivedToMessageToSend = false;
                ShowPreviouslyReceivedToTemplate = false;
                ShowReceivedMessageToSenderAttachment = false;
                ShowMessageToSendAttachments = false;
                ShowMessageToSendAttachment = false;
            }
            else
            {
                ShowReceivedMessage = false;
                ShowPreviouslyReceivedToSender = false;
                ShowPreviouslyReceivedToMessageToSend = false;
                ShowPreviouslyReceivedToTemplate = false;
                ShowReceivedMessageToSenderAttachment = false;
                ShowMessageToSendAttachment = false;
                ShowMessageToSendAttachments = false;
            }
        }
        
        /// <summary>
        /// Reads the practice info for the clinical system currently held in _buddyState and
        /// replaces _messageAppendixTemplates with a new list of its appendix templates.
        /// </summary>
        private async void Load()
        {
            var result = _connectRepository.PracticeInfo(_buddyState.ClinicalSystem);
            _messageAppendixTemplates = result.MessageAppendix.Templates.ToList();
        }
    }
}
