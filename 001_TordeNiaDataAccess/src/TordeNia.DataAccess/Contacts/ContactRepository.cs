/*
 * Fetches contacts over HTTP through the base repository's PostAsync, GetAsync and
 * GetDataFromContentAsync helpers, with addresses taken from the endpoint set given to the base
 * constructor. Searching posts the query and tags the parsed result with it, while listing issues
 * a plain get. Both methods log any failure and rethrow it.
 */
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
                // The query goes into both the endpoint address and the body's search field.
                var resultContent = await PostAsync(EndPoints.FindContact(contact), new
                {
                    search = contact
                });

                var data = await GetDataFromContentAsync<FindContactResponse>(resultContent);
                // Tags the result with the query that produced it; if parsing yields null, this
                // line throws, and the catch below logs and rethrows that error.
                data.SearchQuery = contact;
                
                return data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error finding contacts");
                throw;
            }
        }
        
        public async Task<ListContactResponse> ListContactsAsync() 
        {
            try
            {
                var resultContent = await GetAsync(EndPoints.ListContacts);

                var data = await GetDataFromContentAsync<ListContactResponse>(resultContent);
               
                return data;
            }
            catch (Exception e) {
                Logger.Error(e, "Error listing contacts");
                throw;
            }
        }

        /// <summary>
        /// Overrides the base logger and is set once, in the constructor, for this class's type.
        /// </summary>
        protected override IBuddyLogger Logger { get; }
    }
}
