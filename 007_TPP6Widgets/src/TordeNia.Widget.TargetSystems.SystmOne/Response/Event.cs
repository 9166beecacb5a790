/*
 * Describes one clinical event, taken from XML attributes, with its attachments.
 */
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class Event
    {
        /// <summary>
        /// Kept as the raw attribute text; nothing here parses the date.
        /// </summary>
        [XmlAttribute]
        public string DateTime { get; set; }

        [XmlAttribute]
        public string UserName { get; set; }

        [XmlAttribute]
        public string DoneBy { get; set; }

        [XmlAttribute]
        public string DoneAt { get; set; }

        [XmlAttribute]
        public string Software { get; set; }

        [XmlAttribute]
        public string EventUID { get; set; }

        /// <summary>
        /// Read from Attachment child elements repeated directly under Event.
        /// </summary>
        [XmlElement("Attachment")]
        public Attachment[] Attachment { get; set; }
    }
}
