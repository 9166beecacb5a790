/*
 * Searches conditions by free text, returning a SearchResponse.
 */
using System.Threading.Tasks;

namespace TordeNia.DataAccess.NHS
{
    public interface INHSConditionsRepository
    {
        Task<SearchResponse> SearchConditions(string searchText);
    }
}
