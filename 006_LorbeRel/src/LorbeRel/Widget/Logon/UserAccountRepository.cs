/*
 * Keeps a list of user accounts in an XML file in the data folder. Every change reads the whole
 * list, edits it in memory and writes it all back. A one-slot semaphore makes each read and each
 * read-modify-write cycle wait for the previous one within this instance. Adding creates the
 * folder and file when they are absent, while removing and updating expect the file to exist.
 * Logging out clears the account's flags, then either removes or updates the stored record.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Logon
{
    public class UserAccountRepository : IUserAccountRepository
    {
        readonly IDirectoryLocationProvider _directoryLocationProvider;
        readonly string _filePath;

        /// <summary>
        /// Initial and maximum count are both 1, so only one operation holds it at a time; each
        /// method releases it in finally, so an exception still frees it.
        /// </summary>
        readonly SemaphoreSlim _fileSemaphore;

        public UserAccountRepository(IDirectoryLocationProvider directoryLocationProvider)
        {
            _directoryLocationProvider = directoryLocationProvider;
            // The file name comes from the AccountFileName app setting, and the path is fixed once
            // here.
            _filePath = System.IO.Path.Combine(_directoryLocationProvider.DataFolder,
                    ConfigurationManager.AppSettings["AccountFileName"]);
            _fileSemaphore = new SemaphoreSlim(1, 1);
        }

        public async Task AddAccountAsync(IUserAccount userAccount)
        {
            await _fileSemaphore.WaitAsync();
            try
            {
                var serializer = CreateSerializer();
                List<UserAccount> accounts = new List<UserAccount>();
                // When the file exists, the full list is loaded so the new account is appended
                // rather than replacing earlier ones.
                if (File.Exists(_filePath))
                {
                    using (var file = File.Open(_filePath, FileMode.Open))
                        accounts = (List<UserAccount>)serializer.Deserialize(file);
                }
                else
                {
                    var directoryInfo =
                        Directory.CreateDirectory(_directoryLocationProvider.DataFolder);
                    accounts = new List<UserAccount>();
                }
                accounts.Add(userAccount as UserAccount);
                // FileMode.Create truncates an existing file, so the rewritten list fully replaces
                // the old content.
                using (var file = File.Open(_filePath, FileMode.Create))
                    serializer.Serialize(file, accounts);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }
        public async Task<IEnumerable<UserAccount>> GetAccountsAsync()
        {
            await _fileSemaphore.WaitAsync();
            try
            {
                var serializer = CreateSerializer();
                // A missing file yields an empty list without creating the file.
                if (!File.Exists(_filePath)) return new List<UserAccount>();
                using (var file = File.Open(_filePath, FileMode.OpenOrCreate))
                    return (List<UserAccount>)serializer.Deserialize(file);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }

        /// <summary>
        /// This takes no lock itself; GetAccountsAsync holds it only for the read. It returns null
        /// when no account is flagged current, and the first in file order when several are.
        /// </summary>
        public async Task<UserAccount> GetCurrentAccoutAsync()
        {
            var accounts = await GetAccountsAsync();
            var account = accounts.FirstOrDefault(t => t.IsCurrent);
            return account;
        }


        public async Task RemoveAccountAsync(string userName)
        {
            await _fileSemaphore.WaitAsync();
            try
            {
                var serializer = CreateSerializer();
                List<UserAccount> accounts = new List<UserAccount>();
                using (var file = File.Open(_filePath, FileMode.Open))
                    accounts = (List<UserAccount>)serializer.Deserialize(file);

                // The ordinal comparison makes case differences count. First throws when no name
                // matches, before anything is written, so the file stays as it was.
                var account = accounts.First(t => t.UserName.Equals(userName, StringComparison.Ordinal));
                accounts.Remove(account);

                // Truncate empties the file before writing; plain Open would leave trailing bytes
                // of the old, longer XML after a shorter list.
                using (var file = File.Open(_filePath, FileMode.Truncate))
                    serializer.Serialize(file, accounts);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }

        public async Task UpdateAccountAsync(IUserAccount userAccount)
        {
            await _fileSemaphore.WaitAsync();
            try
            {
                var serializer = CreateSerializer();
                List<UserAccount> accounts;
             
                using (var file = File.Open(_filePath, FileMode.Open))
                    accounts = (List<UserAccount>)serializer.Deserialize(file);

                // Only the fields assigned below are copied onto the stored record; all other
                // stored values stay as they are.
                var account = accounts.First(t => t.UserName.Equals(userAccount.UserName, StringComparison.Ordinal));
                account.LastLoggedIn = userAccount.LastLoggedIn;
                account.AccessToken = userAccount.AccessToken;
                account.UserReference = userAccount.UserReference;
                account.SystmOneUserCredential = userAccount.SystmOneUserCredential;
                account.IsCurrent = userAccount.IsCurrent;
                account.LoggedIn = userAccount.LoggedIn;

                using (var file = File.Open(_filePath, FileMode.Truncate))
                    serializer.Serialize(file, accounts);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }

        public async Task LoggedoutAsync(IUserAccount userAccount, bool removeAccount)
        {
            // These flags are set on the caller's object before saving, so an update stores the
            // logged-out state.
            userAccount.LoggedIn = false;
            userAccount.IsCurrent = false;
            // The account is removed only when both conditions are true; for example,
            // removeAccount true with HasEditedUserName false still only updates it.
            if (userAccount.HasEditedUserName && removeAccount)
            {
                await RemoveAccountAsync(userAccount.UserName);
            }
            else
            {
                await UpdateAccountAsync(userAccount);
            }
        }
        XmlSerializer CreateSerializer()
        {
            var type = typeof(List<UserAccount>);
            var serializer = new XmlSerializer(type);
            return serializer;
        }
    }
}
