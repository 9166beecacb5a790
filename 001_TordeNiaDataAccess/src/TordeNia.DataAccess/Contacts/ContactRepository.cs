using System;
using System.Net.Http;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Http;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Contacts
{
    public class ContactRepository : HttpRepositoryBase, IContactRepository
    {
        public ContactRepository(
            IBuddyHttpClientFactory clientFactory,
            ILoggedInTokenProvider tokenProvider,
            IBuddyLoggerFactory buddyLoggerFactory,
            IEndPoints endPoints)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = buddyLoggerFactory.GetLoggerFor<ContactRepository>();
        }

        public async Task<FindContactResponse> FindContacts(string contact)
        {
            try
            {
                var resultContent = await PostRequest(UriHelper.Combine(EndPoints.Contacts, EndPoints.FindContacts), new
                {
                    search = contact
                }, anonymous: true);

                var data = await GetDataFromContentAsync<FindContactResponse>(resultContent);
                data.SearchQuery = contact;
                
                return data;
            }
            catch (Exception e)
            {
                Logger.LogError("Error finding contacts", e);
                throw;
            }
        }
        
        public async Task<ListContactResponse> ListContactsAsync() 
        {
            try
            {
                var resultContent = await GetContent(UriHelper.Combine(EndPoints.Contacts, EndPoints.ListContacts));

                var data = await GetDataFromContentAsync<ListContactResponse>(resultContent);
               
                return data;
            }
            catch (Exception e) {
                Logger.LogError("Error listing contacts", e);
                throw;
            }
        }

        protected override IBuddyLogger Logger { get; }
    }
}
