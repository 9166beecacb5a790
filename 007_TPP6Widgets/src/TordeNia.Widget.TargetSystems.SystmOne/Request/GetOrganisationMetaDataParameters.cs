namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models request for meta information
	/// </summary>
	public class GetOrganisationMetaDataParameters : FunctionParameters
	{
		/// <summary>
		/// ‘Y’ or ‘N’ should GetOrganisationMetaData only be returned for
		/// the currently logged on user. The default is ‘N’.
		/// </summary>
		public string LoggedOnUserOnly { get; set; }
	}
}
