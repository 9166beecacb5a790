/*
 * Reference lookups: coded terms matching search text, and the users-and-teams list.
 */
using System.Threading.Tasks;

namespace TordeNia.DataAccess.ReferenceData
{
    public interface IReferenceDataService
    {
        Task<GetCodedTermsResponse> GetCodedTermsAsync(string searchText);
        Task<UsersAndTeamsResponse> GetUsersAndTeamsAsync();
    }
}
