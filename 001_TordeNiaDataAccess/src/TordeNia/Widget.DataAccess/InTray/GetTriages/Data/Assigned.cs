/*
 * Lists the users and teams something is assigned to, both using the Team shape; null lists are
 * skipped in JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Data
{
  public class Assigned
  {
    [JsonProperty("users", NullValueHandling = NullValueHandling.Ignore)]
    public List<Team> Users { get; set; }

    [JsonProperty("teams", NullValueHandling = NullValueHandling.Ignore)]
    public List<Team> Teams { get; set; }
  }
}
