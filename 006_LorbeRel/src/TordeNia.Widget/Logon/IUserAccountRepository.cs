/*
 * Persistent account store: it lists accounts, fetches the current one, adds and updates accounts,
 * and removes them by username. LoggedoutAsync takes the account together with a removeAccount
 * flag. Reads return the concrete UserAccount type, while writes accept IUserAccount.
 */
using TordeNia.DataAccess.Authentication;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.ReferenceData;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.Logon
{
    public interface IUserAccountRepository
    {
        Task<IEnumerable<UserAccount>> GetAccountsAsync();
        Task<UserAccount> GetCurrentAccoutAsync();
        Task AddAccountAsync(IUserAccount userAccount);
        Task RemoveAccountAsync(string userName);
        Task UpdateAccountAsync(IUserAccount userAccount);
        Task LoggedoutAsync(IUserAccount userAccount, bool removeAccount);
    }

}
