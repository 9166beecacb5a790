using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Abstract base class for event parameter
	/// </summary>
	public abstract class EventParameter
	{
		/// <summary>
		/// Protected so only subclasses such as Attachment and ClinicalCode construct instances.
		/// </summary>
		protected EventParameter()
		{
		}
	}
}
