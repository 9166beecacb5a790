/*
 * Results returned by EmisAPIManager calls, each pairing an EMIS outcome or call result with the
 * data it carries.
 */
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// Immutable once built; EmisWeb reads User and Outcome.
    /// </summary>
    public class GetCurrentUserResponse
    {
        public GetCurrentUserResponse(EmisWebEnums.EMIS_GET_CURRENT_USER_OUTCOME outcome, PersonType user)
        {
            Outcome = outcome;
            User = user;
        }

        public EmisWebEnums.EMIS_GET_CURRENT_USER_OUTCOME Outcome { get; }

        /// <summary>
        /// Null when no user came back; EmisWeb then files nothing.
        /// </summary>
        public PersonType User { get; }
    }

    public class GetOrganisationResponse
    {
        public GetOrganisationResponse(int outcome, OrganisationInformation organisation)
        {
            Outcome = outcome;
            Organisation = organisation;
        }

        public int Outcome { get; }

        public OrganisationInformation Organisation { get; }
    }

    public class SwapPatientResponse
    {
        /// <summary>
        /// The only way shown to build one. IsSuccess is whatever the caller passes, and EmisWeb
        /// reads it to decide whether the swap worked.
        /// </summary>
        public static SwapPatientResponse Failure(EmisWebEnums.EMIS_SWAP_PATIENT_OUTCOME outcome, bool isSuccess)
        {
            return new SwapPatientResponse { Outcome = outcome, IsSuccess = isSuccess };
        }

        public EmisWebEnums.EMIS_SWAP_PATIENT_OUTCOME Outcome { get; private set; }

        public bool IsSuccess { get; private set; }
    }

    public class GetPatientDataResponse
    {
        public static GetPatientDataResponse Failure()
        {
            // EmisWeb only accepts CALL_RESULT.SUCCESS, so this counts as a failure. patientType
            // stays null.
            return new GetPatientDataResponse { CallResult = CALL_RESULT.Failure };
        }

        public CALL_RESULT CallResult { get; set; }

        public string ErrorInformation { get; set; }

        public MedicalRecordType patientType { get; set; }
    }
}
