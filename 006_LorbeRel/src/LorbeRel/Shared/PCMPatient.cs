/*
 * Holds one patient record as settable properties covering identity, contact details, address and
 * messaging flags. PatientName is the only member computed from the others, and nothing here
 * validates or converts the values.
 */
using System;
using TordeNia.Common;
using TordeNia.ClinicalSystems.Tpp;

namespace Shared
{
    public class PCMPatient
    {
        /// <summary>
        /// Leaves every property at its default: strings null, bools false and ints zero. Callers
        /// fill the object through the setters.
        /// </summary>
        public PCMPatient()
        {

        }

        /// <summary>
        /// Unique Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Surgey patient belongs to unique id
        /// </summary>
        public int IdLocation { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }


        /// <summary>
        /// Unique Id per surgery (database)
        /// </summary>
        public string ClientId { get; set; }

        public string NHSNumber { get; set; }

        public string MobileNumber { get; set; }
        public string HasNumber { get; set; }

        public string LandLineNumber { get; set; }

        public string Email { get; set; }

        public string Gender { get; set; }

        public string DateOfBirth { get; set; }


        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }

        public bool ExcludeSending { get; set; }

        public string Type { get; set; }

        public string Deleted { get; set; }

        public bool IDReminderMessage { get; set; }

        public int IDReminderLang { get; set; }

        public string Notes { get; set; }

        public bool TeenageConsent { get; set; }

        public bool ToDelete { get; set; }

        public bool CampaignOptOut { get; set; }

        public int PatientIdOriginal { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Read-only display name built from Surname, FirstName and Title. For example, Lee, Sam
        /// and Dr give "Lee (Sam/Dr)", and a null part becomes empty, so a missing title gives "Lee
        /// (Sam/)".
        /// </summary>
        public string PatientName
        {
            get { return string.Format("{0} ({1}/{2})", Surname, FirstName, Title); }
        }

    }
}
