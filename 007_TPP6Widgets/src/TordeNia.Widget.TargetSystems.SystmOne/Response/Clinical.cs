/*
 * Lists clinical events, read from Event elements repeated directly, without a wrapper.
 */
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class Clinical
    {
        [XmlElement("Event")]
        public Event[] Event { get; set; }
    }
}
