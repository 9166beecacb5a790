/*
 * Prepares what a confirmation dialog shows before a message is processed: recipient details
 * copied from a ProcessMessageRequestInfo, plus a list of RichText warning lines. The constructor
 * copies the request fields, then runs each check once in a fixed order: consent, phone number,
 * patient lookup, clinical system call result, attachment. Each check appends its line to the
 * shared Warnings list, so this call order is the display order. The caller then uses
 * GetIsConfirmationRequired to decide whether the dialog is needed at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeNia.Common;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;

namespace TordeNia.Widget.MessagingWindow
{
    public class ProceedWindowViewModel
    {
        private const string AttachmentWarning = "Attachments can contain sensitive information, please double-check the contents and the recipient.";
        private readonly ClinicalSystemStateResponse _clinicalSystemState;
        private readonly ClinicalSystemPatientIdResponse _clinicalSystemPatientIdResponse;
        /// <summary>
        /// Read only by PatientAndRecipientMatch, which looks it up in the clinical system's list
        /// of patient ids.
        /// </summary>
        private readonly string _recipientClinicalSystemId;

        public ProceedWindowViewModel(ProcessMessageRequestInfo request)
        {
            _clinicalSystemState = request.ClinicalSystemState;
            _clinicalSystemPatientIdResponse = request.ClinicalSystemPatientIdResponse;
            RecipientNhsNumber = request.RecipientNhsNumber;
            RecipientIdentityText = request.RecipientIdentityText;
            _recipientClinicalSystemId = request.RecipientClinicalSystemId;
            // Only an exact empty string gets the placeholder text; a null MobileNumber is copied
            // through unchanged.
            MobileNumber = request.MobileNumber == string.Empty ? "No phone number recorded" : request.MobileNumber;
            AttachmentName = request.AttachmentName;
            // The list must exist before the checks below run, since each one appends to it.
            Warnings = new List<RichText>();
            // The two clinical system checks read the state and id response assigned above, so
            // these calls must stay after those assignments.
            TryAddConsentMessage(request);
            TryAddPhoneMessage(request.DoesPhoneNumberMatch);
            TryAddPatientSystemMessage();
            TryAddClinicalSystemErrorMessage();
            TryAddAttachmentMessage(request);
        }

        public string RecipientNhsNumber { get; }
        public string RecipientIdentityText { get; set; }
        public string MobileNumber { get; set; }
        public string AttachmentName { get; set; }
        public List<RichText> Warnings { get; set; }

        private void TryAddConsentMessage(ProcessMessageRequestInfo request)
        {
            if (!request.HasConsent)
            {
                var warnings = Warnings;
                var richText = RichText.WarningIcon();
                richText.Append("No consent details have been recorded for this patient");
                warnings.Add(richText);
            }
        }

        private void TryAddPhoneMessage(bool doesPhoneNumberMatch)
        {
            if (!doesPhoneNumberMatch)
            {
                var warnings = Warnings;
                var richText = RichText.WarningIcon();
                richText.Append("There is no phone number recorded for the patient on the ");
                richText.AppendBold(_clinicalSystemState.Name);
                warnings.Add(richText);
            }
        }

        /// <summary>
        /// The two checks are independent, so this adds zero, one or two lines. Two lines are added
        /// when the patient is missing and the recipient id is also absent from PatientIds.
        /// </summary>
        private void TryAddPatientSystemMessage()
        {
            if (!_clinicalSystemPatientIdResponse.PatientIsFoundOnSystem)
            {
                var warnings = Warnings;
                var richText = RichText.WarningIcon();
                richText.Append("This patient was not found on the ");
                richText.AppendBold(_clinicalSystemState.Name);
                warnings.Add(richText);
            }

            if (!PatientAndRecipientMatch())
            {
                var warnings = Warnings;
                var richText = RichText.WarningIcon();
                richText.Append("The patient selected differs from the recipient, please verify the message recipient.");
                richText.AppendBold(_clinicalSystemState.Name);
                warnings.Add(richText);
            }
        }

        private void TryAddAttachmentMessage(ProcessMessageRequestInfo request)
        {
            // Any attachment adds the fixed AttachmentWarning line, whatever the attachment's name
            // or content.
            if (request.HasAttachmentToMessage)
            {
                var warnings = Warnings;
                var richText = RichText.WarningIcon();
                richText.Append(AttachmentWarning);
                warnings.Add(richText);
            }
        }

        /// <summary>
        /// Confirmation is needed only when the clinical system is connected and at least one
        /// warning exists. For example, when disconnected with three warnings the result is false,
        /// and when connected with no warnings it is false too.
        /// </summary>
        internal bool GetIsConfirmationRequired()
        {
            return _clinicalSystemState.IsConnected ? Warnings.Count > 0 : false;
        }

        private bool PatientAndRecipientMatch()
        {
            // The recipient's clinical system id must appear exactly in the returned id list. A
            // single non-matching id, or an empty list, counts as a mismatch.
            return _clinicalSystemPatientIdResponse.PatientIds.Contains(_recipientClinicalSystemId);
        }

        /// <summary>
        /// Adds at most one line for the lookup's call result. SUCCESS adds nothing, each named
        /// failure adds its own sentence, and any other value adds the generic unexpected-response
        /// line. Each line ends with the clinical system's name in bold.
        /// </summary>
        private void TryAddClinicalSystemErrorMessage()
        {
            var callResult = _clinicalSystemState.CallResult;
            switch (callResult)
            {
                case CALL_RESULT.SUCCESS:
                    return;
                case CALL_RESULT.NO_PATIENTS_FOUND:
                {
                    var warnings = Warnings;
                    var richText = RichText.WarningIcon();
                    richText.Append("No patients were found on the ");
                    richText.AppendBold(_clinicalSystemState.Name);
                    warnings.Add(richText);
                    break;
                }
                case CALL_RESULT.TOO_MANY_PATIENTS_FOUND:
                {
                    var warnings = Warnings;
                    var richText = RichText.WarningIcon();
                    richText.Append("More than one patient was found on the ");
                    richText.AppendBold(_clinicalSystemState.Name);
                    warnings.Add(richText);
                    break;
                }
                case CALL_RESULT.ERROR:
                {
                    var warnings = Warnings;
                    var richText = RichText.WarningIcon();
                    richText.Append("Could not match the patient on the ");
                    richText.AppendBold(_clinicalSystemState.Name);
                    warnings.Add(richText);
                    break;
                }
                case CALL_RESULT.NOT_CONNECTED:
                {
                    var warnings = Warnings;
                    var richText = RichText.WarningIcon();
                    richText.Append("Could not connect to the ");
                    richText.AppendBold(_clinicalSystemState.Name);
                    warnings.Add(richText);
                    break;
                }
                // Covers any CALL_RESULT value not listed above, so every outcome other than
                // SUCCESS still produces a warning.
                default:
                {
                    var warnings = Warnings;
                    var richText = RichText.WarningIcon();
                    richText.Append("An unexpected response was received from the ");
                    richText.AppendBold(_clinicalSystemState.Name);
                    warnings.Add(richText);
                    break;
                }
            }
        }
    }
}
