using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Defines a boolean filter, indicating whether or not to return various components of GetPatientRecord
	/// </summary>
	public class Filter
	{
		/// <summary>Defines whether or not to return attachments</summary>
		public string Attachments { get; set; }

		/// <summary>Defines whether or not to return demographics</summary>
		public string Demographics { get; set; }

		/// <summary>Defines whether or not to return clinical codes.
		/// This overrides recorddate and leaveRecordOpen settings in GetPatientRecordParameters.
		/// When set to false, all records up to current time on the clinical system are returned.
		/// </summary>
		public string ClinicalCode { get; set; }
	}
}
