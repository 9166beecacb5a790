/*
 * Data-transfer types for patient calls: request bodies whose JSON keys are fixed by Newtonsoft
 * JsonProperty attributes, and result types that pair a deserialized payload with an ErrorMessage
 * and an HttpStatusCode. The combined result nests the communication-details and
 * last-message-status types, so a single JSON document can fill the patient, patient info, allowed
 * channels and last statuses at once. Properties without an attribute, such as ErrorMessage and
 * StatusCode, are matched by their C# names.
 */
using TordeNia.Widget.Patient;
using Newtonsoft.Json;
using System.Net;

namespace TordeNia.Common.Patient
{
    public class AddPatientResult
    {
        public string ErrorMessage { get; set; }
        public string Output { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }

    public class AddPatientRequest
    {
        /// <summary>
        /// The attribute string, not the property name, sets the camelCase wire key, so renaming a
        /// property keeps the JSON unchanged.
        /// </summary>
        [JsonProperty("clinicalSystemId")] 
        public string ClinicalSystemId { get; set; }

        [JsonProperty("dateOfBirth")] 
        public string DateOfBirth { get; set; }

        /// <summary>
        /// Date of birth and NHS number stay plain strings; this type applies no format or
        /// check-digit validation.
        /// </summary>
        [JsonProperty("nhsNumber")] 
        public string NHSNumber { get; set; }
        
        [JsonProperty("gender")]
        public string Gender { get; set; }
        
        [JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        
        [JsonProperty("surname")]
        public string Surname { get; set; }
        
        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; }
        
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
    }

    public class GetCombinedPatientDataResult
    {
        [JsonProperty("patient")]
        public clsPatient Patient { get; set; }
        
        /// <summary>
        /// These hyphenated keys cannot come from C# names, so the attributes are needed for the
        /// combined response to bind.
        /// </summary>
        [JsonProperty("patient-info")] 
        public clsPatientV2 PatientV2 { get; set; }
        
        [JsonProperty("allowed-communication-channels")]
        public PatientCommunicationDetails PatientCommunicationDetails { get; set; }
        
        [JsonProperty("last-message-status")]
        public GetLastMessageStatusResult LastMessageStatus { get; set; }
        
        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class GetLastMessageStatusResult
    {
        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Each channel gets its own LastMessageStatus; a key missing from the JSON leaves that
        /// property null.
        /// </summary>
        [JsonProperty("sms")]
        public LastMessageStatus LastSMSStatus { get; set; }

        [JsonProperty("nshApp")]
        public LastMessageStatus LastNHSAppStatus { get; set; }

        [JsonProperty("nhsMail")]
        public LastMessageStatus LastNHSMailStatus { get; set; }
        
        [JsonProperty("myGp")] 
        public LastMessageStatus LastMyGPStatus { get; set; }
    }
    
    public class LastMessageStatus
    {
        [JsonProperty("lastStatus")] 
        public string LastStatus { get; set; }
        
        [JsonProperty("message")] 
        public string Message { get; set; }
    }

    public class CreatePatientCareSummaryRequest
    {
        [JsonProperty("patientId")]
        public string PatientId { set; get; }
    }
    public class RetrievePatientCareSummaryRequest
    {
        [JsonProperty("requestId")]
        public string RequestId { set; get; }
    }

    public class CreatePatientCareSummaryResponse
    {
        /// <summary>
        /// Uses the same requestId key that RetrievePatientCareSummaryRequest sends.
        /// </summary>
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class RetrievePatientCareSummaryResponse
    {
        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class GetPatientCommunicationDetailsResult
    {
        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public PatientCommunicationDetails PatientCommunicationDetails { set; get; }
    }
    
    public class PatientCommunicationDetails
    {
        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; }
        
        /// <summary>
        /// These keys are PascalCase, unlike the camelCase keys elsewhere; NHSAppEnrolled reads as
        /// false when the key is absent, and EmailAddress is bound from NhsMail.
        /// </summary>
        [JsonProperty("NhsAppEnrolled")]
        public bool NHSAppEnrolled { get; set; }
        
        [JsonProperty("NhsMail")]
        public string EmailAddress { get; set; }
    }
}
