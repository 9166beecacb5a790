/*
 * Contact result shapes: a list reply split into individuals and organisations, each giving a
 * display name through IRecipient, and a search reply that is itself a list of Contact.
 */
using System.Collections.Generic;
using TordeNia.Widget.BuddyCommon;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Contacts
{
    public class ListContactResponse
    {
        public List<Individual> Individual { get; set; }
        public List<Organisation> Organisation { get; set; }
    }

    /// <summary>
    /// Deriving from List makes Newtonsoft.Json read a JSON array into it; SearchQuery comes from
    /// FindContacts after parsing, not from the payload.
    /// </summary>
    public class FindContactResponse : List<Contact>
    {
        public string SearchQuery { get; set; }
    }
    
    public class Individual : IRecipient
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// For example, FirstName "Ann" and LastName null give "Ann " with a trailing space.
        /// </summary>
        public string DisplayName => $"{FirstName} {LastName}";
    }

    public class Organisation : IRecipient
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("organisation")]
        public string OrganisationName { get; set; }
        
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        public string DisplayName => OrganisationName;
    }
}
