using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models patient identity information such as NHS number
	/// </summary>
	public class Identity
	{
		/// <summary>
		/// Gets/sets the NHS Number
		/// </summary>
		[XmlElement("NHSNumber")]
		public string NhsNumber { get; set; }
	}
}
