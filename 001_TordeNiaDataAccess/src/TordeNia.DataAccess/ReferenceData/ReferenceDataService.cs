/*
 * Fetches reference data over HTTP through the inherited repository base: a coded-term search by
 * text, and the combined users-and-teams list. Each method issues a GET to an endpoint taken from
 * the injected endpoint set. It then deserializes the returned content into that method's response
 * type.
 */
namespace TordeNia.DataAccess.ReferenceData
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using TordeNia.Widget.DataAccess;
    using TordeNia.Widget.DataAccess.Http;
    using TordeNia.Widget.BuddyCommon;
    using TordeNia.Widget.Common.Logging;

    public class ReferenceDataService : HttpRepositoryBase, IReferenceDataService
    {
        public ReferenceDataService(
            IBuddyHttpClientFactory clientFactory,
            ILoggedInTokenProvider tokenProvider,
            IBuddyLoggerFactory buddyLoggerFactory,
            IEndPoints endPoints)
            : base(tokenProvider, endPoints, clientFactory)
        {
            // This fills the overridden Logger property, which is get-only and so can be assigned
            // only in the constructor.
            Logger = buddyLoggerFactory.GetLoggerFor<ReferenceDataService>();
        }

        public async Task<GetCodedTermsResponse> GetCodedTermsAsync(string searchText)
        {
            var queryParameters = new Dictionary<string, string> { ["searchText"] = searchText };

            var httpContent = await GetAsync(
                EndPoints.CodedTerms,
                queryParameters);

            var usersAndTeams = await GetDataFromContentAsync<GetCodedTermsResponse>(httpContent);

            // The response JSON carries no search query, so the original text is set here to
            // record which query produced these results.
            usersAndTeams.SearchQuery = searchText;

            return usersAndTeams;
        }

        public async Task<UsersAndTeamsResponse> GetUsersAndTeamsAsync()
        {
            var httpContent = await GetAsync(EndPoints.GetUsersAndTeams);
            var usersAndTeams = await GetDataFromContentAsync<UsersAndTeamsResponse>(httpContent);

            return usersAndTeams;
        }

        protected override IBuddyLogger Logger { get; }
    }
}
