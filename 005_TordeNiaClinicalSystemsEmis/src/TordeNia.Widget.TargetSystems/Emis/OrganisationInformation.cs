using System.IO;
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// The organisation EMIS Web has open: its locations and their types, from its MedicalRecord XML.
    /// </summary>
    public class OrganisationInformation
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MedicalRecordType));

        public OrganisationInformation(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var record = (MedicalRecordType)Serializer.Deserialize(reader);
                Location = record.Location;
                LocationType = record.TypeOfLocation;
            }
        }

        public LocationType[] Location { get; }

        public TypeOfLocationType[] LocationType { get; }
    }
}
