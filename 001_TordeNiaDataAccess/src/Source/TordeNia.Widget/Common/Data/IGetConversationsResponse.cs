/*
 * One page of conversation summaries, together with the page size and the page count.
 */
using System.Collections.Generic;

namespace TordeNia.Widget.Common.Data
{
    public interface IGetConversationsResponse
    {
        IEnumerable<IConversationSummary> Conversations { get; }
        int PageSize { get; }
        int PageCount { get; }
    }
}
