/*
 * Reads one page of failed messages, with its paging totals, from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TordeNia.Widget.DataAccess.InTray.FailedMessages;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class GetFailedMessagesResponse
    {
        [JsonProperty("data")] public List<FailedMessage> Items { get; set; }

        [JsonProperty("page")] public int Page { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize
        {
            // Computed, not read: the property has no setter, so an incoming "pageSize" is
            // ignored. Up to 30 items report a fixed 35; above that, integer division applies, so
            // 100 items over 3 pages gives 33.
            get
            {
                if (TotalItems <= 30) return 35;
                return TotalItems / PageCount;
            }
        }

        [JsonProperty("pages")] public int PageCount { get; set; }

        [JsonProperty("total")] public int TotalItems { get; set; }
    }
}
