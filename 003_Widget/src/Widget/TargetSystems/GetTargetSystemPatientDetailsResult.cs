/*
 * Result of fetching patient details from a target system: a call result, an error message, the
 * patient update and combined patient data.
 */
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.Widget.Patient;


namespace TordeNia.Widget.TargetSystems
{
	public class GetTargetSystemPatientDetailsResult
	{
		public GetTargetSystemPatientDetailsResult(){}

		public CALL_RESULT callresult { get; set; }
		public string ErrorMessage { get; set; }
		public PatientUpdate patient { get; set; }

		public GetCombinedPatientDataResult CombinedPatientData { get; set; }
	}
}
