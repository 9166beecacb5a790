/*
 * Maps an NHS conditions JSON payload, whose "significantLink" array becomes a list of name and
 * URL pairs, and rewrites each link from the API host to the public host.
 */
using TordeNia.Widget.DataAccess;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TordeNia.DataAccess.NHS
{
    public class Condition
    {
        public Condition() { }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        public string FormattedUrl(IEndPoints endPoints)
        {
            // Every occurrence of the API host text is replaced, so a URL without it comes back
            // unchanged.
            return Url.Replace(endPoints.NHSApiHost, endPoints.NHSPublicHost);
        }
    }

    public class Conditions
    {
        public Conditions() { }

        [JsonProperty("significantLink")]
        public List<Condition> ConditionsList { get; set; }
    }
}
