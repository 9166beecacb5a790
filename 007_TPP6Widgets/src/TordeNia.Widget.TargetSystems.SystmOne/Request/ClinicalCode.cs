using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models a clinical code within UpdatePatientRecord
	/// </summary>
	public class ClinicalCode : EventParameter
	{
		/// <summary>
		/// Gets/sets the code
		/// </summary>
		public Code Code { get; set; }
		
		/// <summary>
		/// Gets/sets the free text which accompanies the code
		/// </summary>
		public string FreeText { get; set; }
	}
}
