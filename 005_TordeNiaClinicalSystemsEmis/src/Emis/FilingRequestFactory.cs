/*
 * Builds an XML medical record that files one patient contact for the Emis target system as a
 * single consultation. The constructor captures the request, user, settings and coding, fixes one
 * timestamp, and picks the organisation's first location and its matching location type. Every
 * element built later reuses these values. Get wraps one consultation in a MedicalRecordType and
 * serializes it to a string. The consultation's element list holds the message event, then an
 * optional additional coded event, then one element per attachment. The request's contact channel
 * and its triage and reply flags choose which configured message text and filing code are used.
 */
using TordeNia.Common;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.ClinicalSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.Emis
{
    internal class FilingRequestFactory
    {
        /// <summary>
        /// Numeric ids for the consultation's typeId; GetConsultation writes GpEncounter, which is
        /// 0.
        /// </summary>
        public static class ConsultationTypeValues
        {
            public const int GpEncounter = 0;
            public const int CommunityAssessment = 1;
            public const int CommunityIntervention = 2;
        }

        public static class DateFormatValues
        {
            public const int DDMMYYYY = 0;
            public const int MMMMYYYY = 1;
            public const int YYYY = 2;
            public const int Unkown = 3;
            public const int DDMMYY_HHMMSS = 4;
        }

        public static class FilingStatusValues
        {
            public const string NewFile = "0";
            public const string EditFile = "1";
            public const string DeleteFile = "2";
        }

        private const string SmsMapScheme = "SNOMED";
        /// <summary>
        /// Shared value for the organisation summary and source reference fields on the
        /// consultation and on every event.
        /// </summary>
        private const string DefaultRefId = "";

        private readonly ClinicalSystemUpdateRequest _updateRequest;
        private readonly PersonType _user;
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// The date and time are formatted once in the constructor, so the consultation, events,
        /// attachments and author stamps all carry the same instant.
        /// </summary>
        private readonly string _assignedDate;
        private readonly string _assignedTime;
        /// <summary>
        /// The organisation's first location. Its id becomes the consultation's owner organisation,
        /// and its type id selects _orgLocationType.
        /// </summary>
        private readonly LocationType _orgLocation;
        private readonly TypeOfLocationType _orgLocationType;
        private readonly Coding _coding;

        public FilingRequestFactory(ClinicalSystemUpdateRequest updateRequest, OrganisationInformation orgInfo, PersonType user,
                                                      ISettingsProvider settingsProvider, Coding coding)
        {
            _updateRequest = updateRequest;
            _user = user;
            _settingsProvider = settingsProvider;

            // Local time, read once, so the date and time strings come from the same instant and
            // cannot fall on either side of midnight.
            var now = DateTime.Now;
            _assignedDate = GetAssignedDate(now);
            _assignedTime = GetAssignedTime(now);
            // First throws InvalidOperationException if the organisation has no locations.
            _orgLocation = orgInfo.Location.First();
            // The predicate form of First also throws if no location type's id matches the chosen
            // location's type id. The static string.Equals treats two null ids as equal.
            _orgLocationType = orgInfo.LocationType.First(l => string.Equals(l.id, _orgLocation.typeOfLocation.id));
            _coding = coding;
        }

        /// <summary>
        /// Each call builds and serializes a new record with fresh GUIDs. Calls on the same
        /// instance reuse the timestamp fixed at construction.
        /// </summary>
        internal string Get()
        {
            return GetXmlString(GetRecord());
        }

        #region XmlConstruction
        private MedicalRecordType GetRecord()
        {
            var record = new MedicalRecordType();
            // The record author and every author and updater inside it reference the same user id.
            record.author = new AuthorType { AuthorUserInRoleRN = new IdentType { id = _user.id } };
            record.Item = new[]
            {
                GetConsultation()
            };

            // Person, Location and TypeOfLocation each hold exactly the single object that the
            // consultation's ids point at.
            record.Person = new[]
            {
                _user
            };

            record.Location = new LocationType[]
            {
                _orgLocation
            };

            record.TypeOfLocation = new TypeOfLocationType[]
            {
                _orgLocationType
            };

            return record;
        }

        private ConsultationType GetConsultation()
        {
            var items = new List<ElementListTypeConsultationElement>();

            // Element order is fixed: message event first, then the additional code if one is set,
            // then attachments in the order the request enumerates them.
            items.Add(GetMessageElement());

            if (_updateRequest.AdditionalCode != null)
            {
                items.Add(GetAdditionalCode(_updateRequest.AdditionalCode));
            }

            // HasAttachments is checked before Attachments is enumerated, so a request without
            // attachments contributes no attachment elements.
            if (_updateRequest.HasAttachments)
            {
                items.AddRange(_updateRequest.Attachments.Select(GetAttachmentElement));
            }

            var consultation = new ConsultationType
            {
                id = "",
            };

            // A new GUID on every build, so filing the same request twice yields two distinct
            // consultations.
            consultation.guid = Guid.NewGuid().ToString();

            var id = new IdentType
            {
                id = _user.id
            };
            consultation.Id = id;

            // Joins date and time with a "T", the ISO 8601 combined form. For example, a time of
            // 14:05:09 ends the value with "T14:05:09".
            consultation.date = _assignedDate + "T" + _assignedTime;
            consultation.typeId = ConsultationTypeValues.GpEncounter;
            consultation.custodianIndicator = false;
            consultation.createdByOrganisationSummaryRef = DefaultRefId;

            var consultationId = new IdentType
            {
                id = _orgLocation.id
            };
            // The owner organisation is the location's id, while the owner location below is the
            // location type's id.
            consultation.ownerOrganisationRN = consultationId;

            var consultLocation = new IdentType
            {
                id = _orgLocationType.id
            };
            consultation.ownerLocationRN = consultLocation;

            var author = new AuthorType();
            var authorId = new IdentType
            {
                id = _user.id
            };
            author.AuthorUserInRoleRN = authorId;
            consultation.author = author;

            consultation.ElementList = items.ToArray();

            return consultation;
        }

        private ElementListTypeConsultationElement GetAttachmentElement(AttachmentUploadRecord attachment)
        {
            var attachmentElementTypeRecord = new ElementListTypeConsultationElement()
            {
                id = string.Empty,
                invalid = false
            };

            // Every attachment element gets sequence number "1", as do the message and additional
            // code elements.
            var sequenceNumber = new IntegerCodeType
            {
                value = Convert.ToString(1)
            };

            attachmentElementTypeRecord.SequenceNumber = sequenceNumber;

            var attachmentType = new AttachmentType
            {
                id = string.Empty,
                guid = Guid.NewGuid().ToString(),
                effectiveDate = _assignedDate,
                effectiveTime = _assignedTime
            };

            var updaterId = new IdentType
            {
                id = _user.id
            };

            attachmentType.updatedBy = updaterId;

            var author = new AuthorType();
            var authorId = new IdentType
            {
                id = _user.id
            };
            author.AuthorUserInRoleRN = authorId;
            attachmentType.author = author;

            // GetExtension returns the extension with its leading dot, or an empty string if there
            // is none. For example, "letter.pdf" gives ".pdf" and "letter" gives "".
            attachmentType.attachmentType = System.IO.Path.GetExtension(attachment.FileName);
            attachmentType.attachmentLabel = attachment.FileName;

            // Each attachment carries the whole consultation text, so with several attachments the
            // text is repeated on each.
            attachmentType.attachmentText = _updateRequest.ConsultationText;

            attachmentElementTypeRecord.Item = attachmentType;

            return attachmentElementTypeRecord;
        }

        private ElementListTypeConsultationElement GetMessageElement()
        {
            // Stays empty for any contact channel other than Email or SMS, which the default
            // branch leaves untouched.
            var filingMessage = string.Empty;

            // For Email, the triage flag picks the triage outcome text or the reply text. For SMS,
            // the triage flag is checked first and wins over IsPatientReply. Only non-triage SMS
            // is split into conversation text for patient replies or marketing text otherwise.
            // GetFilingCode makes the same choice for the code.
            switch (_updateRequest.PatientContactChannel)
            {
                case TordeNia.Common.Enums.PatientContactChannel.Email:
                    filingMessage = _updateRequest.IsTriageOutcome ? _settingsProvider.GetEmailTriageOutcomeMessageContent() : _settingsProvider.GetEmailReplyMessageContent();
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.SMS:
                    if (_updateRequest.IsTriageOutcome)
                    {
                        filingMessage = _settingsProvider.GetSmsTriageOutcomeMessageContent();
                    }
                    else
                    {
                        filingMessage = _updateRequest.IsPatientReply ? _settingsProvider.GetSmsConversationMessageContent() : _settingsProvider.GetSmsMarketingMessageContent();
                    }
                    break;
                default:
                    break;
            }

            var consultationElementTypeRecord = new ElementListTypeConsultationElement()
            {
                id = string.Empty,
                guid = Guid.NewGuid().ToString(),
                createdByOrganisationSummaryRef = DefaultRefId,
                SequenceNumber = new IntegerCodeType { value = Convert.ToString(1) },
                invalid = false
            };

            // The message is filed as an HPC event with the contact's text as its value and the
            // selected message as its comment.
            var ev = new EventType
            {
                id = string.Empty,
                guid = Guid.NewGuid().ToString(),
                positionSpecified = (false),
                type = EventTypeEventType.HPC,
                publishableEvent = false,
                createdByOrganisationSummaryRef = DefaultRefId,
                effectiveDate = _assignedDate,
                reset = (18),
                effectiveTime = _assignedTime
            };

            // Unlike the consultation and attachment ids, the event updater and author also carry
            // the user's organisation reference and guid.
            var updaterId = new IdentType
            {
                organisationRN = _user.organisationSummaryRef,
                id = _user.id,
                guid = _user.guid
            };
            ev.updatedBy = updaterId;

            var author = new AuthorType();
            var authorId = new IdentType
            {
                organisationRN = _user.organisationSummaryRef,
                id = _user.id,
                guid = _user.guid
            };
            author.AuthorUserInRoleRN = authorId;
            // The author stamp uses the same combined date-time string as the consultation date.
            author.date = _assignedDate + "T" + _assignedTime;
            ev.author = author;

            ev.comment = filingMessage;
            ev.value = _updateRequest.ConsultationText;
            // The version is always derived from ReadCodeV3_SystemOne, so it is the CTV3 scheme's
            // text, whatever the coding's own read code version. The code scheme below does follow
            // _coding.
            ev.version = MapReadcode(ReadCodeVersion.ReadCodeV3_SystemOne).ToString();
            ev.sourceOrganisationRN = DefaultRefId;

            // GetFilingCode runs twice, querying the settings provider each time. The result is
            // two separate but equal code objects, one in code and one in Item.
            ev.code = GetFilingCode();
            ev.Item = GetFilingCode();

            consultationElementTypeRecord.Item = ev;

            return consultationElementTypeRecord;
        }

        /// <summary>
        /// Files the request's extra coded term as a second HPC event, built like the message
        /// event. The term is the comment, the term's code is the filing code, and no value is set.
        /// </summary>
        private ElementListTypeConsultationElement GetAdditionalCode(CodedTerm codedTerm)
        {
            var consultationElementTypeRecord = new ElementListTypeConsultationElement
            {
                id = string.Empty,
                guid = Guid.NewGuid().ToString(),
                createdByOrganisationSummaryRef = DefaultRefId
            };

            var seqNumber = new IntegerCodeType();
            seqNumber.value = Convert.ToString(1);
            consultationElementTypeRecord.SequenceNumber = seqNumber;
            consultationElementTypeRecord.invalid = false;

            var ev = new EventType
            {
                id = string.Empty,
                guid = Guid.NewGuid().ToString(),
                positionSpecified = (false),
                type = EventTypeEventType.HPC,
                publishableEvent = false,
                createdByOrganisationSummaryRef = DefaultRefId,
                effectiveDate = _assignedDate,
                reset = (18),
                effectiveTime = _assignedTime
            };

            var updaterId = new IdentType
            {
                organisationRN = _user.organisationSummaryRef,
                id = _user.id,
                guid = _user.guid
            };
            ev.updatedBy = updaterId;

            var author = new AuthorType();
            var authorId = new IdentType()
            {
                organisationRN = _user.organisationSummaryRef,
                id = _user.id,
                guid = _user.guid
            };
            author.AuthorUserInRoleRN = authorId;
            author.date = _assignedDate + "T" + _assignedTime;
            ev.author = author;

            ev.comment = codedTerm.Term;
            ev.version = MapReadcode(ReadCodeVersion.ReadCodeV3_SystemOne).ToString();
            ev.sourceOrganisationRN = DefaultRefId;

            ev.code = GetFilingCode(codedTerm);
            ev.Item = GetFilingCode(codedTerm);

            consultationElementTypeRecord.Item = ev;

            return consultationElementTypeRecord;
        }

        /// <summary>
        /// Chooses the filing code value and display term by the same channel, triage and reply
        /// rules as GetMessageElement. Both come from settings keyed by _coding. For other channels
        /// the value and display term stay empty, but the scheme is still mapped from the coding.
        /// </summary>
        private StringCodeType GetFilingCode()
        {
            var xml = string.Empty;
            var description = string.Empty;

            switch (_updateRequest.PatientContactChannel)
            {
                case TordeNia.Common.Enums.PatientContactChannel.Email:
                    xml = _updateRequest.IsTriageOutcome ? _settingsProvider.GetEmailTriageOutcomeFilingXml(_coding) : _settingsProvider.GetEmailReplyFilingXml(_coding);
                    description = _updateRequest.IsTriageOutcome ? _settingsProvider.GetEmailTriageOutcomeFilingShortDescription(_coding) : _settingsProvider.GetEmailReplyFilingShortDescription(_coding);
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.SMS:
                    if (_updateRequest.IsTriageOutcome)
                    {
                        xml = _settingsProvider.GetSmsTriageOutcomeFilingXml(_coding);
                        description = _settingsProvider.GetSmsTriageOutcomeFilingShortDescription(_coding);
                    }
                    else
                    {
                        xml = _updateRequest.IsPatientReply ? _settingsProvider.GetSmsConversationFilingXml(_coding) : _settingsProvider.GetSmsMarketingFilingXml(_coding);
                        description = _updateRequest.IsPatientReply ? _settingsProvider.GetSmsConversationFilingShortDescription(_coding) : _settingsProvider.GetSmsMarketingFilingShortDescription(_coding);
                    }
                    break;
                default:
                    break;
            }

            var result = new StringCodeType
            {
                value = xml,
                scheme = MapReadcode(_coding.ReadCodeVersion),
                displayTerm = description,
                partialReadCodeSelected = true
            };

            return result;
        }

        /// <summary>
        /// Builds the code directly from the supplied term: its code as the value and its term as
        /// the display text, with the scheme from _coding.
        /// </summary>
        private StringCodeType GetFilingCode(CodedTerm codedTerm)
        {
            var result = new StringCodeType
            {
                value = codedTerm.Code,
                scheme = MapReadcode(_coding.ReadCodeVersion),
                displayTerm = codedTerm.Term,
                partialReadCodeSelected = true
            };

            return result;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// The serializer is always built for MedicalRecordType, so the argument must be a
        /// MedicalRecordType at run time or Serialize throws InvalidOperationException.
        /// </summary>
        private static string GetXmlString<T>(T record)
        {
            var ns = new XmlSerializerNamespaces();
            // An empty prefix makes this URI the default namespace, so elements are written
            // without a prefix.
            ns.Add("", "http://www.e-mis.com/emisopen/MedicalRecord");
            var serializer = new XmlSerializer(typeof(MedicalRecordType));
            // Serializing through a StringWriter gives an XML declaration naming UTF-16, the
            // writer's encoding.
            using (var writer = new System.IO.StringWriter())
            {
                serializer.Serialize(writer, record, ns);
                return writer.ToString();
            }
        }
        #endregion

        #region Utilities
        private string GetAssignedDate(DateTime now)
        {
            return now.ToString("yyyy-MM-dd");
        }

        private string GetAssignedTime(DateTime now)
        {
            // "HH" is the 24-hour clock, so 2:05:09 PM becomes "14:05:09".
            return now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Emis read codes map to CTV2. SystemOne codes and any other version fall to CTV3.
        /// </summary>
        private StringCodeTypeScheme MapReadcode(ReadCodeVersion readCodeVersion)
        {
            switch (readCodeVersion)
            {
                case ReadCodeVersion.ReadCodeV2_Emis:
                    return StringCodeTypeScheme.CTV2;
                case ReadCodeVersion.ReadCodeV3_SystemOne:
                    return StringCodeTypeScheme.CTV3;
                default:
                    return StringCodeTypeScheme.CTV3;
            }
        }
        #endregion
    }
}
