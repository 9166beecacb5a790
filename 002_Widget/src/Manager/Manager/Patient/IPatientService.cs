using System.Linq;
using TordeNia.Common.Patient;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.Manager
{
    public interface IPatientService
    {
        /// <summary>
        /// Unlike AddPatient, this name starts in lowercase. C# is case-sensitive, so callers and
        /// implementers must use this exact spelling.
        /// </summary>
        GetCombinedPatientDataResult syncGetPatientDetails(string patientId);

        /// <summary>
        /// Creates a new patient from a given reddot add patient request.
        /// </summary>
        /// <param name="patientUpdate">The reddot add patient request.</param>
        AddPatientResult AddPatient(PatientUpdate patientUpdate);
    }
}
