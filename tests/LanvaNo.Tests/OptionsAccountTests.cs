/*
 * Checks the options window's account, analysis-account and storage pages against the stores and
 * profile that the fixture renews for each test. Accounts go into the active mail store before an
 * OptionVM is built and loaded. Edits go through the view model's save or delete calls. A new
 * UserProfile on the same folder then makes the next OptionVM read only what those calls wrote
 * out.
 */
using LanvaNo.Core;
using LanvaNo.Repository.Storage;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Vessel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The options window's account pages on the mail layer's accounts.</summary>
    public class OptionsAccountTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts on a new profile from
        /// the shared fixture and does not clean up after itself.
        /// </summary>
        public OptionsAccountTests(ServerFixture server) => server.NewProfile();

        /// <summary>
        /// The accounts are added to the store before the OptionVM is created and loaded, and
        /// options.Accounts is read only after that. IsNew is false, so they are treated as already
        /// registered rather than awaiting registration.
        /// </summary>
        private static async Task<OptionVM> OpenOptionsAsync(params string[] addresses)
        {
            foreach (var address in addresses)
                MailStore.Active.Accounts.Add(new MailAccount { EmailAddress = address, IsNew = false });
            var options = new OptionVM(new MailVM(), null);
            await options.Load();
            return options;
        }

        [Fact]
        public async Task AccountPage_KeepsItsValuesByAccount_AndDeletingTakesTheAccountOut()
        {
            var options = await OpenOptionsAsync("a@localhost", "b@localhost");
            var second = options.Accounts[1];
            second.MailFilePath = "/tmp/b.mail";
            // Selecting the second account before deleting the first checks that the deletion
            // leaves the selection on the surviving account.
            options.SelectedAccount = second;
            await options.DeleteAccountAsync(options.Accounts[0]);

            Assert.Same(second, options.SelectedAccount);
            // Replacing the active profile with one on the same folder drops what was held in
            // memory. The reopened window therefore shows only what the delete and the path edit
            // wrote out.
            UserProfile.Active = new UserProfile(UserProfile.Active.Folder);
            var reopened = new OptionVM(new MailVM(), null);
            await reopened.Load();
            var account = Assert.Single(reopened.Accounts);
            Assert.Equal("b@localhost", account.DisplayName);
            Assert.Equal("/tmp/b.mail", account.MailFilePath);
        }

        [Fact]
        public async Task AccountPage_RefusesAZeroPollingInterval()
        {
            var options = await OpenOptionsAsync("a@localhost");

            // The boundary lies between 0 and 1: 1 is the smallest interval accepted.
            Assert.False(options.ValidatePollingInterval(0));
            Assert.True(options.ValidatePollingInterval(1));
        }

        [Fact]
        public async Task StorageCompaction_ShrinksTheVesselStore_WhichReadsBackTheSame()
        {
            var store = VesselStore.Load();
            // The ids are written and saved first so the file has contents to compact and a size
            // to compare against.
            store.ArchivedIds.AddRange(new[] { 3, 5, 8 });
            store.Save();
            var path = System.IO.Path.Combine(UserProfile.Active.Folder, "Vessel.ndb");
            var before = new System.IO.FileInfo(path).Length;

            // Compaction must shrink the file yet leave it readable: the same ids come back in the
            // same order.
            await new StorageRepository().Compact(NdbType.Vessel);

            Assert.True(new System.IO.FileInfo(path).Length < before);
            Assert.Equal(new[] { 3, 5, 8 }, VesselStore.Load().ArchivedIds);
        }

        [Fact]
        public async Task AnalysisAccountPage_CheckedAccountsAreAnalysedAfterSaving()
        {
            var options = await OpenOptionsAsync("a@localhost", "b@localhost");
            var item = options.AnalyzerAccounts.Single(a => a.Name == "b@localhost");
            item.IsChecked = true;
            // IsChecked is set and then SelectionChecked_Click is called on the same item, as a
            // click would do, before the page is saved.
            options.SelectionChecked_Click(item);
            await options.SaveMmaAccountOption();

            // Reloading after the save shows the stored choice: only the second account is
            // checked, in the store's order.
            await options.LoadMmaAccountOption();
            Assert.Equal(new[] { false, true }, options.AnalyzerAccounts.Select(a => a.IsChecked));
        }
    }
}
