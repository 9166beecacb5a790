/*
 * Immutable page of conversation summaries with paging figures, all set once through the
 * constructor.
 */
using System.Collections.Generic;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class GetConversationResponse : IGetConversationsResponse
    {
        public GetConversationResponse(IEnumerable<IConversationSummary> conversations, int pageSize, int pageCount)
        {
            // The sequence is stored as given, so a lazy query runs again each time Conversations
            // is enumerated.
            Conversations = conversations;
            PageSize = pageSize;
            PageCount = pageCount;
        }

        public IEnumerable<IConversationSummary> Conversations { get; }
        public int PageSize { get; }
        public int PageCount { get; }
    }
}
