/*
 * Holds one in-tray page as raw summary rows plus paging figures; each row has its own Get that
 * converts it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class GetInTrayResponse
    {
        [JsonProperty("items")]
        public List<ConversationSummaryFactory> Items { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("pageCount")]
        public int PageCount { get; set; }
    }
}
