using TordeNia.Widget.Patient;

namespace TordeNia.Widget.TargetSystems
{
    /// <summary>
    /// Makes the current patient from what a clinical system reported of the patient open in it.
    /// </summary>
    public static class PatientUpdateBuilder
    {
        /// <summary>The reported patient, known by the clinical system's id under both the names callers read it by.</summary>
        public static PatientUpdate UpdateFrom(GetTargetSystemPatientDetailsResult details, string clinicalSystemName)
        {
            var patient = details.patient ?? new PatientUpdate();
            if (string.IsNullOrEmpty(patient.ClinicalSystemId))
            {
                patient.ClinicalSystemId = patient.ClinicalSystemPatientId;
            }

            if (string.IsNullOrEmpty(patient.ClinicalSystemPatientId))
            {
                patient.ClinicalSystemPatientId = patient.ClinicalSystemId;
            }

            return patient;
        }
    }
}
