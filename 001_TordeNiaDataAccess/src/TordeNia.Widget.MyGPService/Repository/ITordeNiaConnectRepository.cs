/*
 * Declares authentication, practice and patient lookups, patient creation, SMS and email settings,
 * version checks, users and teams, and patient care summaries. Most members take a token string as
 * their first argument. Synchronous and Task-returning members are mixed, and the V2 patient
 * lookup exists in both forms. The caller chooses between GetPatientInfoV2Async and
 * GetPatientInfoV2Synch.
 */
using System.Threading.Tasks;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Common.Patient;
using TordeNia.Widget.Patient;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.MyGPService.Repository
{
    public interface ITordeNiaConnectRepository
    {
        /// <summary>
        /// Takes a user reference, an extended flag, a version and an installation context instead
        /// of a token, and returns synchronously.
        /// </summary>
        AuthenticationResponse PostAuthenticate(string userReference, bool extended, string version, string installationContext);


        Task<DeleteResponse> DeleteGUIDAsync(string token, string guid);
        GetPracticeInfoResponse GetPracticeInfo(string token);
        /// <summary>
        /// syncGetPatientInfo returns GetPatientResult, while both V2 lookups return
        /// GetPatientV2Result.
        /// </summary>
        GetPatientResult syncGetPatientInfo(string token, string patientNumber);
        GetCombinedPatientDataResult GetCombinedPatientInfo(string token, string patientNumber);
        AddPatientResult AddPatient(string token, PatientUpdate patientUpdate);
        Task<GetPatientV2Result> GetPatientInfoV2Async(string token, string patientNumber);
        GetPatientV2Result GetPatientInfoV2Synch(string token, string patientNumber);
        Task<GetPatientCommunicationDetailsResult> GetPatientCommunicationChannelsAsync(string token, string patientNumber);

        Task<SMSSettings> GetSMSSettingsAsync(string token);
        Task<EmailSettings> GetEmailSettingsAsync(string token);
        /// <summary>
        /// Takes an ILoggedInTokenProvider rather than a token string, and returns the interval in
        /// minutes as a double.
        /// </summary>
        double GetTriageInboxRefreshIntervalMinutes(ILoggedInTokenProvider tokenProvider);

        /// <summary>
        /// VersionCheck2 and SaveUpdateVersionAvailableAsync take no token.
        /// </summary>
        VersionCheckResponse VersionCheck2(string buddyRequest, string version);
        Task SaveUpdateVersionAvailableAsync(string version);

        Task<UsersAndTeamsResponse> GetUsersAndTeamsAsync(string token);

        /// <summary>
        /// The care summary pair takes no token either. Creation takes a patient id, and retrieval
        /// takes a request id and a file name.
        /// </summary>
        Task<CreatePatientCareSummaryResponse> CreatePatientCareSummary(string patientId);
        Task<RetrievePatientCareSummaryResponse> RetrievePatientCareSummary(string requestId, string filename);
    }

}
