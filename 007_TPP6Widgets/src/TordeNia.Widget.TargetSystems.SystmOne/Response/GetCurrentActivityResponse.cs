/*
 * Payload holding an Identity and the text of every repeated Activity element.
 */
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class GetCurrentActivityResponse : Response
    {
        public Identity Identity { get; set; }

        [XmlElement("Activity")]
        public string[] Activity { get; set; }
    }
}
