namespace TordeNia.DataAccess.ReferenceData
{
    using Newtonsoft.Json;

    /// <summary>
    /// Holds a team's string id and name, read from JSON keys id and name.
    /// </summary>
    public class Team
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
