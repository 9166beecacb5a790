/*
 * Patient record for DataContractSerializer; only members marked DataMember are serialized, and
 * identifier is a public field rather than a property.
 */
using System.Runtime.Serialization;

namespace TordeNia.Widget.Patient
{
    [DataContract]
    public class clsPatient
    {
        [DataMember]
        public string birthDate { get; set; }
        [DataMember]
        public string gender { get; set; }
        [DataMember]
        public Identifier[] identifier;
        [DataMember]
        public Name[] name { get; set; }
        [DataMember]
        public Telecom[] telecom { get; set; }

        /// <summary>
        /// Without DataMember, this member and every member below it are skipped by
        /// DataContractSerializer.
        /// </summary>
        public bool excludeSending { get; set; }

        public bool hasMyGp { get; set; }
        public string mobileNumber { get; set; }

        public int id { get; set; }
    }
}
