/*
 * Translates between MessageAuthorType values and their lowercase string keys, using a two-entry
 * list built once in the static constructor. It also offers direct checks for the patient and
 * clinician keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.DataAccess.InTray
{
    public static class MessageAuthorTypeFactory
    {
        public const string ClinicianKey = "clinician";
        public const string PatientKey = "patient";
        
        private static readonly List<(MessageAuthorType type, string key)> AuthorTypes;

        static MessageAuthorTypeFactory()
        {
            var authorTypes = new List<(MessageAuthorType type, string key)>();
            authorTypes.Add(new (MessageAuthorType.Clinician, ClinicianKey));
            authorTypes.Add(new (MessageAuthorType.Patient, PatientKey));
            AuthorTypes = authorTypes;
        }

        public static MessageAuthorType Get(string key)
        {
            // Keys are matched ignoring case, so "Clinician" resolves to
            // MessageAuthorType.Clinician.
            var type = AuthorTypes.FirstOrDefault(t => t.key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

            if (type.type == default(MessageAuthorType) && type.key == string.Empty)
                throw new ArgumentException($"Unknown AuthorType: {key}");
            
            return type.type;
        }

        public static string GetKey(MessageAuthorType type)
        {
            // First throws InvalidOperationException for a type that has no entry in the list.
            var key = AuthorTypes.First(t => t.type == type);
            return key.key;
        }

        public static bool IsPatient(string key)
        {
            // This comparison is case-sensitive, so "Patient" does not match here.
            return PatientKey.Equals(key, StringComparison.InvariantCulture);
        }

        public static bool IsClinician(string key)
        {
            // Unlike IsPatient, this ignores case, so "CLINICIAN" returns true.
            return ClinicianKey.Equals(key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
