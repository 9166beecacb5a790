/*
 * Carries one patient's identifiers, name, contact details and consents, and turns the whole
 * object into JSON. The full name is worked out from the name parts unless one has been set.
 */
using System.Linq;
using Newtonsoft.Json;

namespace TordeNia.Widget.Patient
{
    /// <summary>
    /// The patient that a clinical system or the patient search has in focus.
    /// </summary>
    public class PatientUpdate
    {
        /// <summary>
        /// Null until FullName is set; while it is null, the getter builds the name.
        /// </summary>
        string _fullName;

        /// <summary>
        /// A new object on every read, so changing one does not change the next.
        /// </summary>
        public static PatientUpdate Empty => new PatientUpdate();

        public string PatientId { get; set; }
        public string ClinicalSystemId { get; set; }
        public string ClinicalSystemPatientId { get; set; }
        public string NhsNumber { get; set; }
        public string PatientNumber { get; set; }

        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string FullName
        {
            // Example: Title "Mr", no first name and LastName "Smith" give "Mr Smith". Empty parts
            // are skipped, not joined as extra spaces.
            get => _fullName ?? string.Join(" ", new[] { Title, FirstName, LastName }.Where(s => !string.IsNullOrEmpty(s)));
            set => _fullName = value;
        }

        public string DateOfBirth { get; set; }
        public string Gender { get; set; }
        public bool IsSexMale { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        public string AllocatedGpId { get; set; }
        public string AllocatedGpName { get; set; }

        public bool? SmsConsent { get; set; }
        public TordeNia.Common.ClinicalSystemConsent? ElectiveCareConsent { get; set; }
        public TordeNia.Common.ClinicalSystemConsent? ElectiveCareEmailConsent { get; set; }

        public bool ExcludeSending { get; set; }
        public string SmsNumberVerificationCode { get; private set; }
        public string SmsNumberForManualVerification { get; set; }

        /// <summary>
        /// The only way to set the code, as its setter is private.
        /// </summary>
        public void SetSmsNumberVerificationCode(string code) => SmsNumberVerificationCode = code;

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
