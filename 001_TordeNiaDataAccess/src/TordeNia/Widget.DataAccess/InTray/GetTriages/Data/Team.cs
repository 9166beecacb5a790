/*
 * Maps a JSON object with id, name and a separate "team" field, which is read into TeamName.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Data
{
  public class Team
  {
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("team")]
    public string TeamName { get; set; }
  }
}
