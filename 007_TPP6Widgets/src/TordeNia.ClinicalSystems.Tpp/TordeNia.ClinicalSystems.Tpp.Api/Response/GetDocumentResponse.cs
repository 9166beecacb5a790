using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    /// <summary>
    /// The XML root must be an element named "Response" in this namespace, whatever the class is
    /// called, so renaming the class leaves the wire format unchanged. DocumentFile is kept as the
    /// raw base64 text and is not decoded here.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://tempuri.org/XMLSchema.xsd"), XmlRoot("Response", Namespace = "http://tempuri.org/XMLSchema.xsd", IsNullable = false)]
    public class GetDocumentResponse: Response
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetDocumentResponse"/> class.
        /// </summary>
        public GetDocumentResponse()
        {
        }

        /// <summary>
        /// Gets or sets the document file base64.
        /// </summary>
        /// <value>
        /// The document file base64.
        /// </value>
        [XmlElement]
        public string DocumentFile { get; set; }

        /// <summary>
        /// Gets or sets the state of the record.
        /// </summary>
        /// <value>
        /// The state of the record.
        /// </value>
        [XmlElement]
        public string RecordState { get; set; }
    }

    /// <summary>
    /// All three values are read from XML attributes, not child elements. FileSize stays a string,
    /// so a non-numeric size cannot fail deserialization.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://tempuri.org/XMLSchema.xsd")]
    public class Attachment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        public Attachment()
        {
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [XmlAttribute("FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        /// <value>
        /// The size of the file.
        /// </value>
        [XmlAttribute("FileSize")]
        public string FileSize { get; set; }

        /// <summary>
        /// Gets or sets the document uid.
        /// </summary>
        /// <value>
        /// The document uid.
        /// </value>
        [XmlAttribute("DocumentUID")]
        public string DocumentUID { get; set; }
    }
}
