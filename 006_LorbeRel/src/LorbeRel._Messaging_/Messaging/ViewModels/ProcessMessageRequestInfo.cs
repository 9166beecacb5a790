/*
 * Holds the details of one message request as a bag of settable properties with no logic of its
 * own, so callers fill it in and read it back. Six members are public and the rest are internal,
 * so code outside this assembly can reach only the attachment, contact channel, custom email,
 * out-of-hours and slot type values.
 */
namespace TordeNia.Widget.MessagingWindow
{
    #pragma warning disable CS1591
    using TordeNia.Common.Enums;
    using TordeNia.DataAccess.Selfbook;
    using TordeNia.Widget.ClinicalSystems;
    public class ProcessMessageRequestInfo
    {
        /// <summary>
        /// The body is empty, so every string starts as null, every flag as false and each enum at
        /// its default value until a caller sets it.
        /// </summary>
        public ProcessMessageRequestInfo() { }

        internal string PatientNhsNumber { get; set; }

        internal string PatientClinicalSystemId { get; set; }

        internal bool IsConsentGiven { get; set; }

        public bool HasAttachment { get; set; }

        public string AttachmentName { get; set; }

        public PatientContactChannel PatientContactChannel { get; set; }

        public string CustomPatientEmail { get; set; }

        internal string PatientContactDetails { get; set; }

        internal bool DoesPhoneNumberMatch { get; set; }

        internal bool DoesEmailMatch { get; set; }

        internal ClinicalSystemStateResponse ClinicalSystemState { get; set; }

        internal ClinicalSystemPatientIdResponse CurrentPatientId { get; set; }

        internal string RecipientIdentityText { get; set; }

        internal string Subject { get; set; }

        internal MessageType MessageType { get; set; }

        public bool IsOutOfHours { get; set; }

        public SlotType SelfbookSlotType { get; set; }
    }

    #pragma warning restore CS1591
}
