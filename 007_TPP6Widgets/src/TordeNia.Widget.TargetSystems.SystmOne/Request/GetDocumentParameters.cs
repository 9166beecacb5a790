namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models the parameter block for the GetDocument function
	/// </summary>
	public class GetDocumentParameters : FunctionParameters
	{
		/// <summary>
		/// Gets/sets the patient identity information to allow SystmOne to locate am appropriate patient record
		/// </summary>
		public Identity Identity { get; set; }

		/// <summary>
		/// The DocumentUID for which to request retrieval (as returned by GetPatientRecord)
		/// </summary>
		public string DocumentUID { get; set; }

		/// <summary>
		/// The path to which to write the file
		/// </summary>
		public string WriteTo { get; set; }
	}
}
