using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Parameter block for the GetPatientRecord function; LeaveRecordOpen holds the literal 'Y' or
	/// 'N', not a boolean.
	/// </summary>
	public class GetPatientRecordParameters : FunctionParameters
	{
		/// <summary>
		/// Gets/sets the patient identity information
		/// </summary>
		public Identity Identity { get; set; }
		
		/// <summary>
		/// Defines a boolean filter, indicating whether or not to return various components of GetPatientRecord
		/// </summary>
		public Filter Filter { get; set; }

		/// <summary>
		/// 'Y' or ‘N’ determines whether or not the session is left open on the patient after calling GetPatientRecord. The default is ‘N’.
		/// </summary>
		public string LeaveRecordOpen { get; set; }
	}
}
