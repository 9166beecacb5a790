using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class UnreadMessagesResponse
    {
        /// <summary>
        /// The patients' replies in the signed-in user's conversations that nobody has read yet.
        /// </summary>
        [JsonProperty("messageIds")]
        public List<string> MessageIds { get; set; }
    }
}
