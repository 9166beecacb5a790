/*
 * Abstract base for the parameter block a ClientIntegrationRequest carries, one subclass per
 * SystmOne function.
 */
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// XmlSerializer needs these to write and read each subclass.
	/// </summary>
	[XmlInclude(typeof(GetOrganisationMetaDataParameters))]
	[XmlInclude(typeof(FunctionParameters))]
	[XmlInclude(typeof(GetPatientRecordParameters))]
	[XmlInclude(typeof(GetDocumentParameters))]
	[XmlInclude(typeof(UpdatePatientRecordParameters))]
	public abstract class FunctionParameters
	{
		protected FunctionParameters()
		{

		}
	}
}
