using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Represents a coded entry, e.g. using the R tree or clinical terms version 3
	/// </summary>
	public class Code
	{
		/// <summary>
		/// The code value within the referenced scheme
		/// </summary>
		[XmlAttribute(AttributeName ="Code")]
		public string Code_{get;set;}

		/// <summary>
		/// Gets/sets the scheme
		/// </summary>
		[XmlAttribute]
		public string Scheme { get; set; }
	}
}
