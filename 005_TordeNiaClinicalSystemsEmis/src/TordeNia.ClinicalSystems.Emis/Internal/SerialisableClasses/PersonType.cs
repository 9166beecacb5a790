/*
 * Parses one "Person" XML element into this instance. It deserialises a second PersonType, then
 * copies each public property across, so properties declared in other parts of the partial class
 * come over too.
 */
using System.IO;
using System.Xml.Serialization;

public partial class PersonType
{
    /// <summary>
    /// Built once and reused. The root name and namespace are given explicitly because the fragment
    /// is a bare Person element.
    /// </summary>
    private static readonly XmlSerializer Serializer =
        new XmlSerializer(typeof(PersonType), new XmlRootAttribute("Person") { Namespace = "http://www.e-mis.com/emisopen/MedicalRecord" });

    public PersonType()
    {
    }

    /// <summary>
    /// The person an EMIS Web "Person" element describes.
    /// </summary>
    public PersonType(string xml)
    {
        using (var reader = new StringReader(xml))
        {
            var person = (PersonType)Serializer.Deserialize(reader);
            // Copies through reflection, since the constructor cannot assign the deserialised
            // instance to this.
            foreach (var property in typeof(PersonType).GetProperties())
            {
                property.SetValue(this, property.GetValue(person));
            }
        }
    }

    public string organisationSummaryRef { get; set; }
}
