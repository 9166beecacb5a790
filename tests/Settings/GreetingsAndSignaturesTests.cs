/*
 * Covers GreetingsAndSignaturesRepository for two kinds of user. The first already has greetings
 * and a signature on the backend; they are read, updated by type and read again. The second has
 * none there, and the first read returns the greeting and signature text taken from the app
 * settings. Both tests build the repository after signing in, through a local helper.
 */
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.GreetingsAndSignatures;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.Common.Extensions;
using Xunit;

namespace TordeNia.Tests.Settings
{
    [Collection(HostsCollection.Name)]
    public class GreetingsAndSignaturesTests
    {
        private readonly HostsFixture _hosts;

        public GreetingsAndSignaturesTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        private async Task<GreetingsAndSignaturesRepository> SignInAsync(string userName, string password)
        {
            var user = await _hosts.SignInAsync(userName, password);
            // The repository also receives the shared settings, besides the endpoints, the user
            // and the client factory.
            return new GreetingsAndSignaturesRepository(_hosts.EndPoints, user, _hosts.ClientFactory, _hosts.Settings, _hosts.LoggerFactory);
        }

        [Fact]
        public async Task GreetingsAndTheSignatureAreReadAndEachTypeIsUpdatedInPlace()
        {
            var repository = await SignInAsync("a.carter", "Riverside-1");

            var before = await repository.GetGreetingsAndSignatures();
            // Updates replace the item of the given type in place: there are three greetings
            // before and after, and the response's Data carries id 601.
            var greeting = await repository.UpdateGreetingByType(new UpdateSignatureOrGreetingRequest { ItemType = GreetingAndSignaturesEnums.StandardGreeting, ItemContent = "Hello [TITLE] [SURNAME]," });
            var signature = await repository.UpdateSignatureByType(new UpdateSignatureOrGreetingRequest { ItemType = GreetingAndSignaturesEnums.UserSignature, ItemContent = "Dr A Carter" });
            var after = await repository.GetGreetingsAndSignatures();

            Assert.Equal(3, before.Greetings.Count);
            Assert.Equal("Kind regards, Dr Alice Carter, Riverside Surgery", Assert.Single(before.Signatures).ItemContent);
            Assert.True(greeting.Success);
            Assert.Equal(601, greeting.Data.Id);
            Assert.True(signature.Success);
            Assert.Equal(3, after.Greetings.Count);
            // Only the standard greeting is picked out by type; its [TITLE] and [SURNAME]
            // placeholders are stored exactly as typed.
            Assert.Equal("Hello [TITLE] [SURNAME],", after.Greetings.Single(g => g.ItemType == GreetingAndSignaturesEnums.StandardGreeting).ItemContent);
            Assert.Equal("Dr A Carter", Assert.Single(after.Signatures).ItemContent);
        }

        [Fact]
        public async Task AUserWithNoneOnTheBackendHasTheToolbarsOwnSettingsMovedThere()
        {
            // These app settings are written before the repository is built, so they are in place
            // whenever it reads them for a user with nothing on the backend.
            ConfigurationManagerWrapper.SetAppSetting("MessageGreetingsText", "Dear [TITLE] [SURNAME],");
            ConfigurationManagerWrapper.SetAppSetting("UserSignatureText", "Chandra Singh, Reception");
            var repository = await SignInAsync("c.singh", "Riverside-3");

            var moved = await repository.GetGreetingsAndSignatures();

            // Exactly one greeting comes back and it is typed as standard;
            // HasAutomaticPlaceholders is false even though its text holds placeholders.
            var greeting = Assert.Single(moved.Greetings);
            Assert.Equal(GreetingAndSignaturesEnums.StandardGreeting, greeting.ItemType);
            Assert.Equal("Dear [TITLE] [SURNAME],", greeting.ItemContent);
            Assert.False(greeting.HasAutomaticPlaceholders);
            // The signature likewise comes from the UserSignatureText setting, as the only
            // signature.
            Assert.Equal("Chandra Singh, Reception", Assert.Single(moved.Signatures).ItemContent);
        }
    }
}
