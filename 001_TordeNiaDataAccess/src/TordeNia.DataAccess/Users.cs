namespace TordeNia.DataAccess.ReferenceData
{
    using Newtonsoft.Json;

    /// <summary>
    /// Holds a user's string id and name, read from JSON keys id and name.
    /// </summary>
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
