/*
 * Payload for organisation metadata, holding just the Site element and its ID.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class GetOrganisationMetaDataResponse : Response
    {
        public Site Site { get; set; }
    }
}
