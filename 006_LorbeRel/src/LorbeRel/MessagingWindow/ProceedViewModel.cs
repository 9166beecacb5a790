/*
 * Builds the confirmation screen data for an outgoing patient message: the recipient details, a
 * description of the delivery channel, and an ordered list of warnings. The constructor copies
 * values from the request and then runs a fixed sequence of TryAdd checks. Each check appends a
 * RichText with a template key, plus format parameters where the template has placeholders, when
 * its condition holds. GetIsConfirmationRequired then turns that list into a yes/no decision.
 * ScheduledDateTime is the only property here that is set through the base class's SetProperty.
 */
using System;
using System.Collections.Generic;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Resources;
using TordeNia.Widget.Common.ViewModels;
using Unity;

namespace TordeNia.Widget.MessagingWindow
{
    public class ProceedViewModel : YesNoViewModelBase
    {
        /// <summary>
        /// Templates containing {0} or {1} are paired with Params on the RichText that uses them.
        /// Templates without placeholders are added with no Params.
        /// </summary>
        private const string strNotificationSentBy = "The message will be sent by text message to";
        private const string strNotificationSentByEmail = "The message will be sent by email to";
        private const string strNotificationSentByNhsApp = "The message will be sent to the patient's NHS App";
        private const string strTextMessage = "text message";
        private const string strEmail = "email";
        private const string strNotification = "NHS App notification";
        private const string strPatientHasNotConsented = "The patient has not consented to messages; the {0} will not ask them to reply.";
        private const string strTheirPhoneNumberDoesNotMatch = "The mobile number differs from the one held in {0}.";
        private const string strTheirEmailAddressDoesNotMatch = "The email address differs from the one held in {0}.";
        private const string strPatientIdNotFound = "The patient could not be found in {0}.";
        private const string strPatientIdsInSOEAndEmisDoNotMatch = "The patient open in {0} is not the recipient of this message.";
        private const string strAttachedFilesWillBeSent = "The attached files will be sent to the patient.";
        private const string strApiFailureAccessDeniedToPatientRecord = "{0} denied access to the patient's record.";
        private const string strApiFailureBuddyCanOnlyPushFilesWhenSOEIsOpen = "Files can only be saved to the record while {0} is open.";
        private const string strApiFailurePatientNotFound = "The patient was not found in {0}.";
        private const string strApiFailureUndocumentedSOE = "{0} did not answer as expected; the message will not be saved to the record.";
        private const string strSucceedNoteUrgentItemsOutOfHours = "The surgery is closed: urgent replies will not be seen until {0}; the surgery closes at {1}.";
        private const string strNoSlotsMessageontheirselfbook = "There are no free slots of the self-book slot type.";

        private readonly ClinicalSystemStateResponse _clinicalSystemState;
        private readonly ClinicalSystemPatientIdResponse _clinicalSystemPatientIdResponse;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IBuddyState _buddyState;
        private readonly string _recipientClinicalSystemId;
        /// <summary>
        /// Not set by the constructor, so it starts as null until ScheduledDateTime is assigned.
        /// </summary>
        private DateTime? _scheduledDateTime;
        /// <summary>
        /// Read only by IsNHSNumberVisible.
        /// </summary>
        private MessageType _messageType;

        public ProceedViewModel(IBuddyState buddyState, ProcessMessageRequestInfo request, ISettingsProvider settingsProvider)
        {
            _clinicalSystemState = request.ClinicalSystemState;
            _clinicalSystemPatientIdResponse = request.CurrentPatientId;
            _buddyState = buddyState;
            RecipientNhsNumber = request.PatientNhsNumber;
            RecipientIdentityText = request.RecipientIdentityText;
            _recipientClinicalSystemId = request.PatientClinicalSystemId;
            // An attachment name is kept only when the request has an attachment and the name is
            // non-empty. For example, HasAttachment false with name "a.pdf" gives "".
            // HasAttachment true with a null name passes null through, because null !=
            // string.Empty.
            AttachmentName = request.HasAttachment && request.AttachmentName != string.Empty
                ? request.AttachmentName
                : string.Empty;
            PatientContactChannel = request.PatientContactChannel;
            PatientContactDetails = request.PatientContactDetails;
            var slotType = request.SelfbookSlotType;
            // The slot type's ToString text is stored as-is. A missing slot type gives an empty
            // string.
            SelfbookLink = slotType == null ? string.Empty : slotType.ToString();
            Subject = request.Subject;

            _messageType = request.MessageType;
            _settingsProvider = settingsProvider;
            // Must exist before the TryAdd calls below, since each one appends to it.
            Warnings = new List<RichText>();

            // The order of these calls is the order of entries in Warnings. TryAddConsentMessage
            // reads PatientContactChannelShortText, so it relies on PatientContactChannel having
            // been set above. TryAddOutOfHoursMessage likewise relies on _settingsProvider already
            // being assigned.
            TryAddConsentMessage(request);
            TryAddPhoneMessage(request.DoesPhoneNumberMatch);
            TryAddEmailMessage(request.DoesEmailMatch);
            TryAddPatientSystemMessage();
            TryAddClinicalSystemErrorMessage();
            TryAddAttachmentMessage(request);
            TryAddOutOfHoursMessage(request);
            TrySelfbookNoSlotsMessage(request);
        }

        public string RecipientNhsNumber { get; }
        public string RecipientIdentityText { get; set; }
        public PatientContactChannel PatientContactChannel { get; set; }

        public string PatientContactChannelText
        {
            get
            {
                // Maps the channel to a full sentence prefix. Any channel other than the three
                // listed falls back to the short "text message" phrase, not to a sentence.
                switch (PatientContactChannel)
                {
                    case PatientContactChannel.SMS:
                        return strNotificationSentBy;
                    case PatientContactChannel.Email:
                        return strNotificationSentByEmail;
                    case PatientContactChannel.NHSApp:
                        return strNotificationSentByNhsApp;
                    default:
                        return strTextMessage;
                }
            }
        }

        public string PatientContactChannelShortText
        {
            get
            {
                // Short channel name used inside other templates. Unlisted channels read the same
                // as SMS.
                switch (PatientContactChannel)
                {
                    case PatientContactChannel.SMS:
                        return strTextMessage;
                    case PatientContactChannel.Email:
                        return strEmail;
                    case PatientContactChannel.NHSApp:
                        return strNotification;
                    default:
                        return strTextMessage;
                }
            }
        }

        public string PatientContactDetails { get; set; }
        public string SelfbookLink { get; set; }
        public string AttachmentName { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// The NHS number is shown only for clinician-to-clinician messages.
        /// </summary>
        public bool IsNHSNumberVisible => _messageType == MessageType.ClinicianToClinician;
        /// <summary>
        /// Settable, so replacing the list after construction discards the computed warnings.
        /// GetIsConfirmationRequired reads whatever list is current.
        /// </summary>
        public List<RichText> Warnings { get; set; }

        public DateTime? ScheduledDateTime
        {
            get
            {
                return _scheduledDateTime;
            }

            set
            {
                // Goes through the base class's SetProperty rather than assigning the field
                // directly.
                SetProperty(ref _scheduledDateTime, value);
            }
        }

        private void TryAddConsentMessage(ProcessMessageRequestInfo request)
        {
            if (request.IsConsentGiven)
            {
                return;
            }

            // The short channel name fills {0}. For example, the Email channel produces "...the
            // email will not ask them to reply."
            Warnings.Add(new RichText
            {
                TemplateKey = strPatientHasNotConsented,
                Params = new[] { PatientContactChannelShortText }
            });
        }

        private void TryAddPhoneMessage(bool doesPhoneNumberMatch)
        {
            if (doesPhoneNumberMatch)
            {
                return;
            }

            // The clinical system's name fills {0} in the template.
            Warnings.Add(new RichText
            {
                TemplateKey = strTheirPhoneNumberDoesNotMatch,
                Params = new[] { _clinicalSystemState.SystemName }
            });
        }

        private void TryAddEmailMessage(bool doesEmailMessageMatch)
        {
            if (doesEmailMessageMatch)
            {
                return;
            }

            Warnings.Add(new RichText
            {
                TemplateKey = strTheirEmailAddressDoesNotMatch,
                Params = new[] { _clinicalSystemState.SystemName }
            });
        }

        private void TryAddPatientSystemMessage()
        {
            // The two checks in this method are independent and neither returns early. A single
            // call can therefore add both the not-found warning and the mismatch warning.
            if (!_clinicalSystemPatientIdResponse.IsPatientSelected)
            {
                Warnings.Add(new RichText
                {
                    TemplateKey = strPatientIdNotFound,
                    Params = new[] { _clinicalSystemState.SystemName }
                });
            }

            if (!PatientAndRecipientMatch())
            {
                // The mismatch warning needs the buddy state to report the clinical system as
                // available. The not-selected warning above has no such condition.
                if (_buddyState.IsClinicalSystemAvailable)
                {
                    Warnings.Add(new RichText
                    {
                        TemplateKey = strPatientIdsInSOEAndEmisDoNotMatch,
                        Params = new[] { _clinicalSystemState.SystemName }
                    });
                }
            }
        }

        private void TryAddAttachmentMessage(ProcessMessageRequestInfo request)
        {
            if (!request.HasAttachment)
            {
                return;
            }

            // No Params are set, because this template has no placeholder.
            Warnings.Add(new RichText
            {
                TemplateKey = strAttachedFilesWillBeSent
            });
        }

        internal bool GetIsConfirmationRequired()
        {
            // Confirmation is asked for only when the clinical system state is available and at
            // least one warning exists. For example, two warnings with IsAvailable false give
            // false, so no confirmation is requested.
            if (_clinicalSystemState.IsAvailable)
            {
                return Warnings.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// Check that the patient ID in the response matches the recipient's clinical system ID
        /// </summary>
        private bool PatientAndRecipientMatch()
        {
            // Uses string ==, which is ordinal and case-sensitive. Two null IDs count as a match.
            return _clinicalSystemPatientIdResponse.PatientId == _recipientClinicalSystemId;
        }

        private void TryAddClinicalSystemErrorMessage()
        {
            // SUCCESS adds nothing. The three listed codes each add their own warning. Any other
            // code adds the generic warning only when the buddy state reports the system
            // available.
            switch (_clinicalSystemState.GetErrorCode())
            {
                case CALL_RESULT.SUCCESS:
                    return;
                case CALL_RESULT.ACCESS_DENIED:
                    Warnings.Add(new RichText
                    {
                        TemplateKey = strApiFailureAccessDeniedToPatientRecord,
                        Params = new[] { _clinicalSystemState.SystemName }
                    });

                    break;
                case CALL_RESULT.INVALID_ON_SITE_SECRET:
                    Warnings.Add(new RichText
                    {
                        TemplateKey = strApiFailureBuddyCanOnlyPushFilesWhenSOEIsOpen,
                        Params = new[] { _clinicalSystemState.SystemName }
                    });
                    break;
                case CALL_RESULT.PATIENT_NOT_FOUND:
                    Warnings.Add(new RichText
                    {
                        TemplateKey = strApiFailurePatientNotFound,
                        Params = new[] { _clinicalSystemState.SystemName }
                    });
                    break;
                default:
                    // Unlisted error codes are ignored when the buddy state says the clinical
                    // system is unavailable.
                    if (_buddyState.IsClinicalSystemAvailable)
                    {
                        Warnings.Add(new RichText
                        {
                            TemplateKey = strApiFailureUndocumentedSOE,
                            Params = new[] { _clinicalSystemState.SystemName }
                        });
                    }
                    break;
            }
        }

        private void TryAddOutOfHoursMessage(ProcessMessageRequestInfo request)
        {
            if (!request.IsOutOfHours)
            {
                return;
            }

            // The start time fills {0} (the "until" point) and the end time fills {1} (the closing
            // time). Both use their default ToString formatting.
            Warnings.Add(new RichText
            {
                TemplateKey = strSucceedNoteUrgentItemsOutOfHours,
                Params = new[]
                {
                    _settingsProvider.WorkingHoursStartTime.ToString(),
                    _settingsProvider.WorkingHoursEndTime.ToString()
                }
            });
        }

        private void TrySelfbookNoSlotsMessage(ProcessMessageRequestInfo request)
        {
            // A null slot type means no self-book link, so no warning is added. Only exactly zero
            // free slots triggers the warning; a negative count does not.
            if (request.SelfbookSlotType != null)
            {
                if (request.SelfbookSlotType.SlotsAvailable == 0)
                {
                    Warnings.Add(new RichText
                    {
                        TemplateKey = strNoSlotsMessageontheirselfbook,
                    });
                }
            }
        }
    }
}
