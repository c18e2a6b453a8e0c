/*
 * Drives the compose view model through the same steps that the compose window's openers and
 * closing use. Each test builds a MailSendVM and runs the load and update calls the window would
 * make, then checks the recipients, subject, body and attachments it ends up with. The draft test
 * covers the full path: save on closing, find on the server, reopen, send. The others load a new
 * message for contacts, a stored circulation draft with no account, and a mailto link.
 */
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// The compose window's jobs through the view model steps its openers and close run
    /// (MailSendWindow: OpenAsync, MakeMailSendWindowModelAsync, the draft save on closing),
    /// against Dovecot and aiosmtpd on this machine.
    /// </summary>
    public class MailSendWindowTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailSendWindowTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        /// <summary>
        /// Shortcut to the fixture's account registration, giving the registered account's view
        /// model.
        /// </summary>
        private Task<MailAccountVM> RegisterAsync() => servers.RegisterAsync();

        /// <summary>
        /// Polls the folder up to 50 times, 100 ms apart, which gives about five seconds before
        /// giving up. Messages saved or sent to the server may show up only after the call returns.
        /// It returns null when nothing is found, so callers assert on the result.
        /// </summary>
        private static async Task<MailMessageVM> FindAsync(MailFolderVM folder, string subject)
        {
            for (var i = 0; i < 50; i++)
            {
                // Each round fetches the folder's messages again instead of reusing the previous
                // list.
                var found = (await folder.GetMessagesAsync()).FirstOrDefault(m => m.Subject == subject);
                if (found != null)
                    return found;
                await Task.Delay(100);
            }
            return null;
        }

        [Fact]
        public async Task DraftSavedOnClosingIsReopenedFromDraftsAndSent()
        {
            var account = await RegisterAsync();
            var accounts = new List<MailAccountVM> { account };
            var compose = new MailSendVM(accounts, account);
            MailSendVM.AddAddresses(compose.MailTo, MailServersFixture.User);
            compose.Subject = "Open position " + Guid.NewGuid().ToString("N");
            compose.HtmlContent = "<p>MV Ocean Star open Singapore</p>";

            // The window's save on closing (SaveDraftAsInitData).
            var saved = await MailSendManager.SaveDraft(await compose.GetMailDraft(canPatchAttachmentUid: false));
            Assert.True(saved.isSuccess);
            var drafts = account.GetFolder(MailFolderType.Drafts);
            var draft = await FindAsync(drafts, compose.Subject);
            // The uid returned by the save must be the server copy's Sid. This is what ties the
            // saved draft to the message found in Drafts.
            Assert.Equal(draft.Sid, saved.data.Uid);

            // MakeMailSendWindowModelAsync for the draft, then the send button.
            var reopened = new MailSendVM(accounts, draft.AccountVM);
            await reopened.CirculationObject.LoadFromMessageVM(draft);
            await reopened.CirculationObject.UpdateMessageFromCirculation(reopened.MessageVM, draft.MailAccountVM.MailAccount, true, true);
            // Reset after loading, so that the loaded content does not count as an edit.
            reopened.MessageVM.IsModified = false;
            Assert.Equal(MailServersFixture.User, Assert.Single(reopened.MailTo).Email);
            await reopened.SendMailAsync();

            Assert.NotNull(await FindAsync(account.GetFolder(MailFolderType.Inbox), compose.Subject));
            // Sending a reopened draft is expected to remove it from Drafts as well as deliver it.
            Assert.DoesNotContain(await drafts.GetMessagesAsync(), m => m.Subject == compose.Subject);
        }

        [Fact]
        public async Task NewMailToContactsAddressesThoseWithAnAddress()
        {
            var account = await RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            // The middle contact has no Pid, so it has no address to send to.
            var contacts = new List<Contact> { new Contact { Name = "Owner", Pid = "owner@ship.test" }, new Contact { Name = "No mail" }, new Contact { Name = "Agent", Pid = "agent@port.test" } };

            // OpenAsync: a new circulation message from the account, with the contacts as members.
            await CirculationObjectService.PrepareCirculationObject(account.MailAccount, compose.CirculationObject, isDraft: false, enableExchange: true);
            compose.CirculationObject.CirculationContacts = contacts;
            await compose.CirculationObject.UpdateMessageFromCirculation(compose.MessageVM, account.MailAccount, true, true);

            // Contacts without a Pid are dropped, and the rest keep their list order.
            Assert.Equal(new[] { "owner@ship.test", "agent@port.test" }, compose.MailTo.Select(a => a.Email));
            // The sender comes from the account passed to PrepareCirculationObject, which the
            // fixture registered as User.
            Assert.Equal(MailServersFixture.User, compose.CirculationObject.CirculationMessage.From);
        }

        [Fact]
        public async Task CirculationDraftReopensWithItsRecipientsTextAndFiles()
        {
            // A real temp file gives the attachment a path that exists.
            var file = System.IO.Path.GetTempFileName();
            var draft = new CirculationDraftMessageVM(null, new LanvaNo.Types.LiteDB.CirculationDraftMessage
            {
                Id = 7, From = MailServersFixture.User, To = { "owner@ship.test", "agent@port.test" },
                Subject = "Circulation", Body = "<p>Open tonnage list</p>", Attachments = { file },
            });
            // There is no account list and no current account: a user's circulation draft loads
            // without any mail account.
            var compose = new MailSendVM(new List<MailAccountVM>(), null);

            // MakeCirculationSendWindowModelAsync for the user's own draft.
            await compose.CirculationObject.LoadFromMessage(draft.CirculationMessage, null, draft.CirculationMessage.CirculationSubject.AsCirculationSubject(), true, false, false, false, null);
            await compose.CirculationObject.UpdateMessageFromCirculation(compose.MessageVM, null, true, true);

            Assert.Equal(new[] { "owner@ship.test", "agent@port.test" }, compose.MailTo.Select(a => a.Email));
            Assert.Equal("Circulation", compose.Subject);
            Assert.Equal("<p>Open tonnage list</p>", compose.HtmlContent);
            Assert.Equal(file, Assert.Single(compose.Attachments));
            // Loading the user's own draft sets the circulation subject to DRAFT.
            Assert.Equal(LanvaNo.Types.Circulation.CirculationSubject.DRAFT, compose.CirculationObject.Subject);
        }

        [Fact]
        public void MailToLinkFillsRecipientsSubjectAndText()
        {
            var compose = new MailSendVM(new List<MailAccountVM>(), null);

            // The link has comma-separated To addresses, a cc query field, and a percent-encoded
            // subject and body, where %20 is a space and %0A a line feed.
            compose.LoadAsMailToLink("mailto:owner@ship.test,agent@port.test?cc=desk@lanvano.test&subject=Open%20position&body=Line%201%0ALine%202");

            Assert.Equal(new[] { "owner@ship.test", "agent@port.test" }, compose.MailTo.Select(a => a.Email));
            Assert.Equal("desk@lanvano.test", Assert.Single(compose.MailCc).Email);
            Assert.Equal("Open position", compose.Subject);
            // The line feed in the link body comes out as a br tag in the HTML content.
            Assert.Equal("Line 1<br>Line 2", compose.HtmlContent);
            // Filling the compose from a link does not count as a user modification.
            Assert.False(compose.IsModified);
        }
    }
}
