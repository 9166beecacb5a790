/*
 * The JSON body that changes a greeting or signature. GreetingOrSignatureType is a second name for
 * ItemType that is kept out of the JSON, and placeholders default to true.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public class UpdateSignatureOrGreetingRequest
    {
        [JsonProperty("itemContent")]
        public string ItemContent { get; set; }
        [JsonProperty("itemType")]
        public string ItemType { get; set; }
        [JsonIgnore]
        public string GreetingOrSignatureType { get => ItemType; set => ItemType = value; }
        [JsonProperty("hasAutomaticPlaceholders")]
        public bool HasAutomaticPlaceholders { get; set; } = true;
    }
}
