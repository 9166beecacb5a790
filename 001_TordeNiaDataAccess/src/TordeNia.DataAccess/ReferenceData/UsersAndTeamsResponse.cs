namespace TordeNia.DataAccess.ReferenceData
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds the users and teams lists returned together, read from JSON keys users and teams.
    /// </summary>
    public class UsersAndTeamsResponse
    {
        [JsonProperty("users")]
        public List<User> Users { get; set; }

        [JsonProperty("teams")]
        public List<Team> Teams { get; set; }
    }
}
