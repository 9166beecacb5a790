/*
 * Filter settings with read and unread toggles, a user id held as text and a numeric PQTypeFilter,
 * with no JSON key overrides.
 */
using TordeNia.DataAccess.Http;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray
{
    public class ConversationExtendedFilter
    {
        public bool IncludeReadConversations { get; set; }
        public bool IncludeUnreadConversations { get; set; }
        public string UserIdFilter { get; set; }
        public int PQTypeFilter { get; set; }
    }
}
