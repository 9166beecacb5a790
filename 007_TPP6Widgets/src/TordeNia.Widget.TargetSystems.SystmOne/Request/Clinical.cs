using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Event entries must be Attachment or ClinicalCode, the types XmlArrayItem names.
	/// </summary>
	public class Clinical
	{
		/// <summary>
		/// Defines the clinical events describing new or updated clinical notes / items, attachments, etc
		/// </summary>
		[XmlArray]
		[XmlArrayItem(typeof(Attachment))]
		[XmlArrayItem(typeof(ClinicalCode))]
		public EventParameter[] Event { get; set; }
	}
}
