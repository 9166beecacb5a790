/*
 * Postal address made of seven free-text string parts, each mapped by Json.NET to a JSON key of
 * the same name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    /// <summary>
    /// DataContractSerializer writes only members marked DataMember, and none are marked here; the
    /// JsonProperty names govern Json.NET.
    /// </summary>
    [DataContract]
    public class Address
    {
        [JsonProperty("HouseName")]
        public string HouseName { get; set; }

        [JsonProperty("HouseNumber")]
        public string HouseNumber { get; set; }

        [JsonProperty("Road")]
        public string Road { get; set; }

        [JsonProperty("Locality")]
        public string Locality { get; set; }

        [JsonProperty("Town")]
        public string Town { get; set; }

        [JsonProperty("County")]
        public string County { get; set; }

        [JsonProperty("Postcode")]
        public string Postcode { get; set; }
    }
}
