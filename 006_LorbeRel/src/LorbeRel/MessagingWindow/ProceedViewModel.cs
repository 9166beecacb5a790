using System;
using System.Collections.Generic;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Resources;
using Unity;

namespace TordeNia.Widget.MessagingWindow
{
    public class ProceedViewModel : YesNoViewModelBase
    {
        private readonly ClinicalSystemStateResponse _clinicalSystemState;
        private readonly ClinicalSystemPatientIdResponse _clinicalSystemPatientIdResponse;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IBuddyState _buddyState;
        private readonly string _recipientClinicalSystemId;
        private DateTime? _scheduledDateTime;
        private MessageType _messageType;

        public ProceedViewModel(IBuddyState buddyState, ProcessMessageRequestInfo request, ISettingsProvider settingsProvider)
        {
            _clinicalSystemState = request.ClinicalSystemState;
            _clinicalSystemPatientIdResponse = request.ClinicalSystemPatientIdResponse;
            _buddyState = buddyState;
            RecipientNhsNumber = request.PatientNHSNumber;
            RecipientIdentityText = request.PatientIdentity;
            _recipientClinicalSystemId = request.PatientClinicalSystemId;
            AttachmentName = request.HasAttachment && request.AttachmentName != string.Empty
                ? request.AttachmentName
                : string.Empty;
            PatientContactChannel = request.PatientContactChannel;
            PatientContactDetails = request.PatientContactValue;
            var slotType = request.SlotType;
            SelfbookLink = slotType == null ? string.Empty : slotType.ToString();
            Subject = request.Subject;

            _messageType = request.MessageType;
            _settingsProvider = settingsProvider;
            Warnings = new List<RichText>();

            TryAddConsentMessage(request);
            TryAddPhoneMessage(request.DoesPhoneNumberMatch);
            TryAddEmailMessage(request.DoesEmailAddressMatch);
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
                switch (PatientContactChannel)
                {
                    case PatientContactChannel.TextMessage:
                        return strNotificationSentBy;
                    case PatientContactChannel.Email:
                        return strNotificationSentByEmail;
                    case PatientContactChannel.Telephone:
                        return strPatientWillBePhoned;
                    default:
                        return strForInPerson;
                }
            }
        }

        public string PatientContactChannelShortText
        {
            get
            {
                switch (PatientContactChannel)
                {
                    case PatientContactChannel.TextMessage:
                        return strForInPerson;
                    case PatientContactChannel.Email:
                        return strEmail;
                    case PatientContactChannel.Telephone:
                        return strNotification;
                    default:
                        return strForInPerson;
                }
            }
        }

        public string PatientContactDetails { get; set; }
        public string SelfbookLink { get; set; }
        public string AttachmentName { get; set; }
        public string Subject { get; set; }
        public bool IsNHSNumberVisible => _messageType == MessageType.Record;
        public List<RichText> Warnings { get; set; }

        public DateTime? ScheduledDateTime
        {
            get
            {
                return _scheduledDateTime;
            }

            set
            {
                SetProperty(ref _scheduledDateTime, value);
            }
        }

        private void TryAddConsentMessage(ProcessMessageRequestInfo request)
        {
            if (request.IsReplyAllowed)
            {
                return;
            }

            Warnings.Add(new RichText
            {
                Pattern = strTheRequestWillNotPromptMessageCC,
                Replacements = new[] { PatientContactChannelShortText }
            });
        }

        private void TryAddPhoneMessage(bool doesPhoneNumberMatch)
        {
            if (doesPhoneNumberMatch)
            {
                return;
            }

            Warnings.Add(new RichText
            {
                Pattern = strTheirPhoneNumberDoesNotMatch,
                Replacements = new[] { _clinicalSystemState.ToString() }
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
                Pattern = strTheirEmailAddressDoesNotMatch,
                Replacements = new[] { _clinicalSystemState.ToString() }
            });
        }

        private void TryAddPatientSystemMessage()
        {
            if (!_clinicalSystemPatientIdResponse.IsSuccess)
            {
                Warnings.Add(new RichText
                {
                    Pattern = strPatientIdNotFound,
                    Replacements = new[] { _clinicalSystemState.ToString() }
                });
            }

            if (!PatientAndRecipientMatch())
            {
                if (_buddyState.State != BuddyState.CHECK_PATIENT_IDENTITY)
                {
                    Warnings.Add(new RichText
                    {
                        Pattern = strPatientIdsInSOEAndEmisDoNotMatch,
                        Replacements = new[] { _clinicalSystemState.ToString() }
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

            Warnings.Add(new RichText
            {
                Pattern = strZAttachedFileWillBeSent
            });
        }

        internal bool GetIsConfirmationRequired()
        {
            if (_clinicalSystemState.IsIdentified())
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
            return _clinicalSystemPatientIdResponse.Id == _recipientClinicalSystemId;
        }

        private void TryAddClinicalSystemErrorMessage()
        {
            switch (_clinicalSystemState.CallResult)
            {
                case CALL_RESULT.SUCCESS:
                    return;
                case CALL_RESULT.ACCESS_DENIED:
                    Warnings.Add(new RichText
                    {
                        Pattern = strApiFailureAccessDeniedToPatientRecord,
                        Replacements = new[] { _clinicalSystemState.ToString() }
                    });

                    break;
                case CALL_RESULT.INVALID_ON_SITE_SECRET:
                    Warnings.Add(new RichText
                    {
                        Pattern = strApiFailureBuddyCanOnlyPushFilesWhenSOEIsOpen,
                        Replacements = new[] { _clinicalSystemState.ToString() }
                    });
                    break;
                case CALL_RESULT.PATIENT_NOT_FOUND:
                    Warnings.Add(new RichText
                    {
                        Pattern = strApiFailurePatientNotFound,
                        Replacements = new[] { _clinicalSystemState.ToString() }
                    });
                    break;
                default:
                    if (_buddyState.State != BuddyState.CHECK_PATIENT_IDENTITY)
                    {
                        Warnings.Add(new RichText
                        {
                            Pattern = strApiFailureUndocumentedSOE,
                            Replacements = new[] { _clinicalSystemState.ToString() }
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

            Warnings.Add(new RichText
            {
                Pattern = strSucceedNoteUrgentItemsOutOfHours,
                Replacements = new[]
                {
                    _settingsProvider.GetOOHEndTime().ToString(),
                    _settingsProvider.GetOOHStartTime().ToString()
                }
            });
        }

        private void TrySelfbookNoSlotsMessage(ProcessMessageRequestInfo request)
        {
            if (request.SlotType != null)
            {
                if (request.SlotType.SlotsCount == 0)
                {
                    Warnings.Add(new RichText
                    {
                        Pattern = strNoSlotsMessageontheirselfbook,
                    });
                }
            }
        }
    }
}
