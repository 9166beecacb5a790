using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Represents the body of the request to the SystmOne Client Integration Service
	/// </summary>
	[XmlRoot("ClientIntegrationRequest")]
	public class ClientIntegrationRequest<TFunctionParameters> where TFunctionParameters : FunctionParameters
	{
		/// <summary>A 16 digit alphanumeric key that is provided by TPP</summary>
		public string APIKey { get; set; }

		/// <summary>Unique ID of the device integrating with the service</summary>
		public string DeviceID { get; set; }

		/// <summary>The version of the application integrating with the service</summary>
		public string DeviceVersion { get; set; }

		/// <summary>Unique request ID. This is used for debugging purposes, not by SystmOne.</summary>
		public string RequestUID { get; set; }

		/// <summary>
		/// The function to perform. This must be GetPatientRecord, GetDocument, GetOrganisationMetaData or UpdatePatientRecord
		/// </summary>
		public string Function { get; set; }

		/// <summary>
		/// The version of the function to run
		/// </summary>
		public string FunctionVersion { get; set; }

		/// <summary>
		/// Contains the parameters appropriate to the specific function being invoked
		/// </summary>
		public TFunctionParameters FunctionParameters { get; set; }
	}
}
