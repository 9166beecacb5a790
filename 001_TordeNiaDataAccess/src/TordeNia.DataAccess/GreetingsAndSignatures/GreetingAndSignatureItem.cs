/*
 * Holds one greeting or signature as its JSON gives it: the id, the kind of item, the text, and
 * whether automatic placeholders are in it.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public class GreetingAndSignatureItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("itemType")]
        public string ItemType { get; set; }
        [JsonProperty("itemContent")]
        public string ItemContent { get; set; }
        [JsonProperty("hasAutomaticPlaceholders")]
        public bool HasAutomaticPlaceholders { get; set; }
    }
}
