/*
 * Patient identifiers, read as NHSNumber and PseudoNumber child elements.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class Identity
    {
        public string NHSNumber { get; set; }

        public string PseudoNumber { get; set; }
    }
}
