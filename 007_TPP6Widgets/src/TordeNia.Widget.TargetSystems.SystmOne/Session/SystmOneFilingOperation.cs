using System;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
	/// <summary>
	/// Public get/set properties and the implicit parameterless constructor let XmlSerializer store
	/// and reload it. On reload, a stored Id replaces the fresh GUID set at construction.
	/// </summary>
	[Serializable]
	public class SystmOneFilingOperation
	{
		/// <summary>
		/// The file, in the storage folder, that holds the pending filing operations
		/// </summary>
		public const string FileName = "SystmOneSession.xml";

		/// <summary>
		/// Gets/sets the id that tells this operation from the others pending
		/// </summary>
		public string Id { get; set; } = Guid.NewGuid().ToString();

		/// <summary>
		/// Gets/sets the NHS Number identifying the target patient
		/// </summary>
		public string NhsNumber { get; set; }

		/// <summary>
		/// Gets/sets the TordeNia/VIE MessageId for the message to be filed
		/// </summary>
		public string MessageId { get; set; }

		/// <summary>
		/// Gets/sets the SystmOneEventId of the filed note
		/// </summary>
		public string SystmOneEventId { get; set; }

		/// <summary>
		/// Specifies whether file attachments should be filed
		/// </summary>
		public bool IncludeAttachments { get; set; }

	}
}
