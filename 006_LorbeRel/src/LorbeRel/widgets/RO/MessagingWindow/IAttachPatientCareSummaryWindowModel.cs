/*
 * Contract for a window model that fetches a patient care summary asynchronously for a patient id
 * and instance Guid, and exposes the file name, a retrieval flag, a validity flag and a settable
 * cancel flag.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IAttachPatientCareSummaryWindowModel
    {
        string PatientCareSummaryFilename { get; }
        bool IsRetrievingPatientCareSummary { get; }
        bool HasValidPatientCareSummary { get; }
        bool Cancelled { get; set; }
        Task<bool> GetPatientCareSummary(string patientId, Guid instanceId);
    }
}
