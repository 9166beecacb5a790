/*
 * Slim patient record holding only id, excludeSending and hasMyGp, as carried by
 * GetPatientV2Result.
 */
using System.Runtime.Serialization;

namespace TordeNia.Widget.Patient
{
    public class clsPatientV2
    {
        [DataMember]
        public int id { get; set; }

        [DataMember]
        public bool excludeSending { get; set; }

        [DataMember]
        public bool hasMyGp { get; set; }
    }
}
