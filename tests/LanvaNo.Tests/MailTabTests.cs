/*
 * Checks the mail tab's folder actions against the local mail server. Every test starts from
 * FoldersAsync, which builds a fresh source folder and an empty target. The source holds a
 * two-mail thread, linked by InReplyTo and References, and one unrelated mail. Tests then move or
 * copy a selection, filter basic messages by subject and recipient, or mark an inbox read while an
 * all-accounts favourite is shown. A move is expected to carry the whole thread along, while a
 * copy with withThreadMails false takes only the selected mail.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// The mail tab's move and copy to a chosen folder (MailWindowExtensions.MoveToFolderAsync and
    /// CopyToFolderAsync hand the chosen folder's MoveToFolder/CopyToFolder the selection), against
    /// Dovecot on this machine.
    /// </summary>
    public class MailTabTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailTabTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        /// <summary>A source folder holding a mail, a reply to it and an unrelated mail, and an empty target folder.</summary>
        private async Task<(MailVM, MailFolderVM, MailFolderVM)> FoldersAsync()
        {
            // The account is added directly from the fixture's settings, without going through the
            // registration view model.
            var account = new MailAccount();
            servers.FillIn(account);
            var mailVM = new MailVM();
            var accountVM = await mailVM.AddAccountAndApplyMmaAsync(account);
            // Random folder names keep runs from colliding on the shared server.
            var source = await accountVM.CreateFolderAsync("S" + Guid.NewGuid().ToString("N"));
            var target = await accountVM.CreateFolderAsync("T" + Guid.NewGuid().ToString("N"));
            var first = Mail("Fixture", "<f1@ship.test>");
            var reply = Mail("Re: Fixture", "<f2@ship.test>");
            // The reply points at the first mail through both InReplyTo and References, which is
            // what links the two into one thread.
            reply.InReplyTo = "f1@ship.test";
            reply.References.Add("f1@ship.test");
            foreach (var message in new[] { first, reply, Mail("Position list", "<p1@ship.test>") })
                await MailService.Instance.AppendAsync(account, source.FullName, message);
            // Loading fills ThreadMessages, which Find searches.
            await source.LoadMessagesAsync();
            return (mailVM, source, target);
        }

        private static MimeMessage Mail(string subject, string messageId)
        {
            // The angle brackets are trimmed so that MessageId holds the bare id, the same form
            // the threading headers above use.
            var message = new MimeMessage { Subject = subject, MessageId = messageId.Trim('<', '>'), Body = new TextPart("plain") { Text = "Open 20 Dec" } };
            message.From.Add(MailboxAddress.Parse("owner@ship.test"));
            message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            return message;
        }

        /// <summary>
        /// Single throws when the subject is missing or occurs twice, so a broken fixture fails
        /// right here.
        /// </summary>
        private static MailMessageVM Find(MailFolderVM folder, string subject) =>
            folder.ThreadMessages.Cast<MailMessageVM>().Single(m => m.Subject == subject);

        /// <summary>
        /// Subjects are sorted so that comparisons do not depend on the server's order.
        /// </summary>
        private static async Task<string[]> SubjectsAsync(MailFolderVM folder) =>
            (await folder.GetMessagesAsync()).Select(m => m.Subject).OrderBy(s => s).ToArray();

        [Fact]
        public async Task MoveToFolderTakesTheMessagesThreadAlong()
        {
            var (mailVM, source, target) = await FoldersAsync();

            // Only the first mail is selected; the reply is expected to follow it as part of its
            // thread.
            await target.MoveToFolder(MessageDataViewerFactory.CreateWithMail(mailVM), new List<MailMessageVM> { Find(source, "Fixture") }, showStatusMessage: false);

            Assert.Equal(new[] { "Fixture", "Re: Fixture" }, await SubjectsAsync(target));
            Assert.Equal(new[] { "Position list" }, await SubjectsAsync(source));
            // The source's in-memory thread list must drop the moved mails too, not just the
            // server folder.
            Assert.Equal(new[] { "Position list" }, source.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject));
        }

        /// <summary>The thread list's lookup (GetMessagesWithThreadList): the mails with the subject sent to the sender.</summary>
        [Fact]
        public async Task BasicMessagesAreNarrowedBySubjectAndRecipient()
        {
            var (_, source, _) = await FoldersAsync();

            // The lowercase subject and uppercased recipient still match two mails, so both
            // filters ignore case.
            var found = await source.GetBasicMailMessagesAsync(new MailMessageFilter { SubjectIncludes = "fixture", ToIncludes = MailServersFixture.User.ToUpperInvariant() });
            // The owner address is each mail's sender, not a recipient, so the recipient filter
            // matches nothing.
            var none = await source.GetBasicMailMessagesAsync(new MailMessageFilter { SubjectIncludes = "Fixture", ToIncludes = "owner@ship.test" });

            Assert.Equal(new[] { "Fixture", "Re: Fixture" }, found.Select(m => m.Subject).OrderBy(s => s));
            Assert.Empty(none);
        }

        [Fact]
        public async Task CopyToFolderWithoutThreadMailsCopiesOnlyTheSelection()
        {
            var (mailVM, source, target) = await FoldersAsync();

            await target.CopyToFolder(MessageDataViewerFactory.CreateWithMail(mailVM), new List<MailMessageVM> { Find(source, "Fixture") }, showStatusMessage: false, withThreadMails: false);

            Assert.Equal(new[] { "Fixture" }, await SubjectsAsync(target));
            // A copy leaves all three mails in the source.
            Assert.Equal(3, (await SubjectsAsync(source)).Length);
        }

        /// <summary>Mark all as read on a folder that a shown favourite of all accounts gathers: the favourite's list is read again.</summary>
        [Fact]
        public async Task ShownAllInboxesFavouriteFollowsMarkAllAsRead()
        {
            var (mailVM, _, _) = await FoldersAsync();
            var account = mailVM.MailAccounts.Single();
            var inbox = account.GetFolder(MailFolderType.Inbox);
            // read: false leaves an unread mail in the inbox for the favourite to show.
            await MailService.Instance.AppendAsync(account.MailAccount, inbox.FullName, Mail("Unread", "<u1@ship.test>"), read: false);
            var favourite = new MailAllAccountsFolderVM(mailVM, MailFolderType.Inbox, "Inbox");
            // Making the favourite the shown folder is what makes its list follow the inbox
            // change.
            account.SelectedFolder = favourite;
            await favourite.LoadMessagesAsync();
            Assert.Contains(favourite.ThreadMessages.Cast<MailMessageVM>(), m => !m.IsRead);

            await inbox.MarkAllAsRead();

            // NotEmpty stops Assert.All from passing on an empty list.
            Assert.NotEmpty(favourite.ThreadMessages);
            Assert.All(favourite.ThreadMessages.Cast<MailMessageVM>(), m => Assert.True(m.IsRead));
        }
    }
}
