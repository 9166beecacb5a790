using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models a file attachment within UpdatePatientRecord
	/// </summary>
	public class Attachment : EventParameter
	{
		/// <summary>
		/// Specifies the path to the file to upload
		/// </summary>
		public string DocumentPath { get; set; }
	}
}
