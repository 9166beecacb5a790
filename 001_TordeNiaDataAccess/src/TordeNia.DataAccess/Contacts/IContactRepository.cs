/*
 * A recipient with id, display name and email, and a repository that searches contacts by text or
 * lists them asynchronously.
 */
using System.Threading.Tasks;

namespace TordeNia.DataAccess.Contacts
{
    public interface IRecipient {
        /// <summary>
        /// Id is the only settable recipient member.
        /// </summary>
        string Id { get; set; }
        string DisplayName { get; }
        string EmailAddress { get; }
    }

    public interface IContactRepository
    {
        Task<FindContactResponse> FindContacts(string contact);
        Task<ListContactResponse> ListContactsAsync();
    }
}
