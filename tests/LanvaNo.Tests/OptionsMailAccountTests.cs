/*
 * Runs the options' account tests against real mail servers supplied by the fixture. One test
 * registers an account through the register view model and the mail view model, then writes IMAP
 * messages directly through MailKit so it controls their flags before compacting. The other fills
 * in an account, adds it to the store and tests the connection through the options view model.
 * Each test starts on a new profile.
 */
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The options' account page on an account of the mail servers on this machine.</summary>
    public class OptionsMailAccountTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        /// <summary>
        /// A new profile for each test instance keeps accounts added to the store here out of the
        /// next test.
        /// </summary>
        public OptionsMailAccountTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        private static MimeMessage Message(string subject) => new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = "" } };

        [Fact]
        public async Task AccountCompaction_RemovesTheMessagesMarkedDeleted_AndKeepsTheOthers()
        {
            var register = new MailAccountRegisterVM();
            await register.InitSubmitTask("");
            servers.FillIn(register.MailAccount);
            // The register's error message is passed as the assertion message, so a failed
            // registration shows its reason.
            Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
            var account = await new MailVM().AddAccountAndApplyMmaAsync(register.MailAccount, detectProtocol: true);
            // A random suffix keeps the folders of separate runs apart on the shared server. The
            // folder is deleted at the end of the test.
            var folder = await account.CreateFolderAsync("Compaction" + Guid.NewGuid().ToString("N").Substring(0, 6));
            using (var client = await MailService.Instance.ConnectImapAsync(account.MailAccount))
            {
                var imap = await client.GetFolderAsync(folder.FullName);
                await imap.OpenAsync(MailKit.FolderAccess.ReadWrite);
                await imap.AppendAsync(new MailKit.AppendRequest(Message("kept"), MailKit.MessageFlags.None));
                // This message is appended with the Deleted flag but not expunged, so only the
                // compaction should take it out.
                await imap.AppendAsync(new MailKit.AppendRequest(Message("deleted"), MailKit.MessageFlags.Deleted));
                // Disconnecting with true logs out cleanly before the account compaction opens its
                // own connection.
                await client.DisconnectAsync(true);
            }

            await account.AccountCompaction();

            Assert.Equal("kept", Assert.Single(await folder.GetMessagesAsync()).Subject);
            // The folder is removed only when the assertion passes, because a failed assertion
            // throws before this line.
            await folder.DeleteAsync();
        }

        [Fact]
        public async Task TestButton_ShowsWhatTheSelectedAccountsServerAnswered()
        {
            var account = new LanvaNo.Types.Mail.MailAccount { IsNew = false };
            servers.FillIn(account);
            LanvaNo.Types.Mail.MailStore.Active.Accounts.Add(account);
            var options = new LanvaNo.ViewModel.OptionVM(new MailVM(), null);
            await options.Load();

            Assert.Equal(Jaldevo.Globalization.LocalizationString.MsgSuccessfullyConnected, await options.TestMailSetting());
            // The password is changed on the account object that was added to the store, and the
            // next test call is expected to fail. The result is matched with Contains because the
            // wording comes from the server.
            account.Password = "wrong";
            Assert.Contains("Authentication failed", await options.TestMailSetting());
        }
    }
}
