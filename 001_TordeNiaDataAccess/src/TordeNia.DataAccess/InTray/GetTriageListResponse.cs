/*
 * Reads one page of triage items, with its paging fields, from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class GetTriageListResponse
    {
        /// <summary>
        /// Declared as IEnumerable, which Newtonsoft.Json fills with a List when it deserializes.
        /// </summary>
        [JsonProperty("items")]
        public IEnumerable<Triage.TriageItem> Items { get; set; }

        /// <summary>
        /// "currentPage" and "page" are mapped separately, and neither is derived from the other.
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("pageCount")]
        public int PageCount { get; set; }
    }
}
