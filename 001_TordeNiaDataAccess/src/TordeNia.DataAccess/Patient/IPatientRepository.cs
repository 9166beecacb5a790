/*
 * Patient operations: setting a patient's exclude-sending flag by int id, and searching patients
 * by text.
 */
using TordeNia.DataAccess.talnoVikApi;
using System.Threading.Tasks;

namespace TordeNia.DataAccess.Patient
{
    public interface IPatientRepository
    {
        Task SetExcludeSendingAsync(int patientId, bool excludeSending);
        Task<PatientSearchResponse> PatientSearchAsync(string searchText);
    }
}
