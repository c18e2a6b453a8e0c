/*
 * Covers reading mail through the folder and message view models against the local IMAP server. It
 * tests paging, bodies and attachments, moving, copying, deleting, spam, filtered search, threads,
 * raw source and charset choice. Each test uses FolderWithAsync to register an account through
 * MailVM and append unread messages to a folder of its own, then loads the folder and acts on its
 * MailMessageVM items. Results are checked by reloading or searching the folder, so they reflect
 * the server and not only in-memory state. Unique folder names and subjects keep the tests apart
 * on the shared server.
 */
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Label;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// Listing and reading mail through the folder and message view models as the mail tab's
    /// controls call them, against Dovecot on this machine.
    /// </summary>
    public class MailReadingTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailReadingTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        /// <summary>A registered account with a new folder of its own holding the given messages, in that order.</summary>
        private async Task<(MailAccountVM, MailFolderVM)> FolderWithAsync(params MimeMessage[] messages)
        {
            // A new MailAccount is filled from the fixture each time, so every folder belongs to a
            // fresh account view model.
            var account = new MailAccount();
            servers.FillIn(account);
            var accountVM = await new MailVM().AddAccountAndApplyMmaAsync(account);
            var folder = await accountVM.CreateFolderAsync("F" + Guid.NewGuid().ToString("N"));
            foreach (var message in messages)
                await MailService.Instance.AppendAsync(account, folder.FullName, message, read: false);
            return (accountVM, folder);
        }

        /// <summary>
        /// Builds a plain-text message from a fixed sender to the fixture's user; only the subject
        /// and text vary.
        /// </summary>
        private static MimeMessage Mail(string subject, string text = "Open 20 Dec")
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = text } };
            message.From.Add(MailboxAddress.Parse("owner@ship.test"));
            message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            return message;
        }

        [Fact]
        public async Task FolderListsNewestFirstAPageAtATime()
        {
            var (_, folder) = await FolderWithAsync(Mail("one"), Mail("two"), Mail("three"));

            // With 3 messages and a page of 2, the two newest come first and TotalMessageCount
            // already counts all 3; the second call adds the remaining one at the end.
            await folder.FetchMoreMessages(2);
            Assert.Equal(3, folder.TotalMessageCount);
            Assert.Equal(new[] { "three", "two" }, folder.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject));
            await folder.FetchMoreMessages(2);
            Assert.Equal(new[] { "three", "two", "one" }, folder.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject));
        }

        [Fact]
        public async Task MessageIsReadWithItsAttachmentAndMarkedRead()
        {
            var builder = new BodyBuilder { TextBody = "Please find the fixture attached." };
            builder.Attachments.Add("fixture.txt", new byte[] { 1, 2, 3 });
            var mail = Mail("Fixture");
            mail.Body = builder.ToMessageBody();
            var (_, folder) = await FolderWithAsync(mail);
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)Assert.Single(folder.ThreadMessages);

            // Loading the body also marks the message read on the server, as the reload at the end
            // shows.
            await message.LoadMailBodyAsync();

            Assert.Contains("fixture attached", message.Body);
            Assert.Contains("owner@ship.test", message.From);
            var attachment = Assert.Single(message.Attachments);
            Assert.Equal("fixture.txt", attachment.Name);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            // Writes the attachment's decoded bytes to the path; the file must hold exactly the
            // bytes 1, 2, 3.
            await message.SaveAttachmentAsync(attachment, path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            await folder.LoadMessagesAsync();
            Assert.True(((MailMessageVM)folder.ThreadMessages[0]).IsRead);
        }

        [Fact]
        public async Task MarkedReadMessageMovesToAnotherFolder()
        {
            var (account, folder) = await FolderWithAsync(Mail("Cargo"));
            var other = await account.CreateFolderAsync("G" + Guid.NewGuid().ToString("N"));
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];

            // The read flag is set before the move, so the moved copy must keep it.
            await message.SetReadAsync(true);
            await message.MoveToAsync(other);

            // The source list is empty right after the move, and again after a reload from the
            // server.
            Assert.Empty(folder.ThreadMessages);
            await folder.LoadMessagesAsync();
            Assert.Empty(folder.ThreadMessages);
            await other.LoadMessagesAsync();
            var moved = (MailMessageVM)Assert.Single(other.ThreadMessages);
            Assert.True(moved.IsRead);
            Assert.Equal("Cargo", moved.Subject);
        }

        [Fact]
        public async Task DeleteGoesToTrashAndFromTrashForGood()
        {
            var (account, folder) = await FolderWithAsync(Mail("Old position " + Guid.NewGuid().ToString("N")));
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];
            var trash = account.GetFolder(MailFolderType.Trash);

            // Deleting outside Trash moves the message into Trash; deleting it there again removes
            // it for good.
            await message.DeleteAsync();
            // SearchAsync with a null date narrows Trash to this run's unique subject.
            await trash.SearchAsync(message.Subject, null);
            var trashed = (MailMessageVM)Assert.Single(trash.ThreadMessages);
            await trashed.DeleteAsync();
            await trash.SearchAsync(message.Subject, null);

            Assert.Empty(trash.ThreadMessages);
        }

        [Fact]
        public async Task SearchFindsTheOneMessageWithTheText()
        {
            var (_, folder) = await FolderWithAsync(Mail("Tonnage", "Supramax open Singapore"), Mail("Cargo", "Panamax wanted"), Mail("Other", "Nothing"));

            // Searches the last seven days; TotalMessageCount then counts only the hit, not the
            // whole folder.
            await folder.SearchAsync("Panamax", DateTime.Today.AddDays(-7));

            Assert.Equal("Cargo", ((MailMessageVM)Assert.Single(folder.ThreadMessages)).Subject);
            Assert.Equal(1, folder.TotalMessageCount);
        }

        [Fact]
        public async Task SearchTakesTheSearchBoxsStarReadLabelAndEndDayFilters()
        {
            var (_, folder) = await FolderWithAsync(Mail("Starred"), Mail("Read"), Mail("Labelled"));
            var label = (await new LabelVM().AddAsync(Color.Blue, "Subs")).Label;
            await folder.LoadMessagesAsync();
            var messages = folder.ThreadMessages.Cast<MailMessageVM>().ToDictionary(m => m.Subject);
            await messages["Starred"].SetFlaggedAsync(true);
            await messages["Read"].SetReadAsync(true);
            await messages["Labelled"].SetLabelAsync(label, true);
            // Runs a search with empty text, no date and one filter, and returns the listed
            // subjects in display order.
            async Task<string[]> Found(MailFilterType type, string keyword)
            {
                await folder.SearchAsync("", null, new[] { new MailFilter { FilterType = type, Keyword = keyword } });
                return folder.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject).ToArray();
            }

            Assert.Equal(new[] { "Starred" }, await Found(MailFilterType.HasFlag, "true"));
            Assert.Equal(new[] { "Read" }, await Found(MailFilterType.HasRead, "true"));
            // Both unread messages are listed newest first, and Labelled was appended after
            // Starred.
            Assert.Equal(new[] { "Labelled", "Starred" }, await Found(MailFilterType.HasRead, "false"));
            Assert.Equal(new[] { "Labelled" }, await Found(MailFilterType.Label, label.Id));
            // BeforeTime takes ticks as text: today's midnight excludes messages appended today,
            // while tomorrow's midnight includes all three.
            Assert.Empty(await Found(MailFilterType.BeforeTime, DateTime.Today.Ticks.ToString()));
            Assert.Equal(3, (await Found(MailFilterType.BeforeTime, DateTime.Today.AddDays(1).Ticks.ToString())).Length);
        }

        [Fact]
        public async Task SearchMatchesEachWordAndTheMemosAndCardsKeptHere()
        {
            var (_, folder) = await FolderWithAsync(Mail("Words", "Supramax open Singapore"), Mail("Memo", "Singapore only"), Mail("Carded", "Handysize open"));
            await folder.LoadMessagesAsync();
            var messages = folder.ThreadMessages.Cast<MailMessageVM>().ToDictionary(m => m.Subject);
            await messages["Memo"].SaveMemoAsync("Call owners");
            await messages["Carded"].LoadMailBody(false);
            var cards = new CardManager(new CardStore(Path.Combine(Path.GetTempPath(), "lanvano-mailcards-" + Guid.NewGuid().ToString("N"))));
            // Saves a tonnage card linked to the Carded message, and CardManager.Current is
            // pointed at this store so the search can see it.
            await cards.SaveTonnage(new TonnageItem { VesselName = "Fixture Star" }, null, messages["Carded"].CreateCardMailInfo());
            CardManager.Current = () => cards;
            async Task<string[]> Found(MailFilterType type, string keyword)
            {
                await folder.SearchAsync(null, null, new[] { new MailFilter { FilterType = type, Keyword = keyword } });
                return folder.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject).ToArray();
            }

            // All requires every word in any order: only Words contains both Singapore and
            // Supramax.
            Assert.Equal(new[] { "Words" }, await Found(MailFilterType.All, "Singapore Supramax"));
            // Exclusion keeps messages without the word: Words and Memo both contain Singapore, so
            // only Carded remains.
            Assert.Equal(new[] { "Carded" }, await Found(MailFilterType.Exclusion, "Singapore"));
            Assert.Equal(new[] { "Memo" }, await Found(MailFilterType.HasMemo, "true"));
            Assert.Equal(new[] { "Carded" }, await Found(MailFilterType.HasCards, "true"));
            // After the HasCards search, the single listed item carries its card as loaded from
            // the store.
            var card = Assert.Single(((MailMessageVM)folder.ThreadMessages.Single()).CardItems);
            Assert.Equal("Fixture Star", Assert.IsType<TonnageItem>(card).VesselName);
        }

        [Fact]
        public async Task SelectingAMailMarksItReadInItsOwnFolderOnly()
        {
            var (account, folder) = await FolderWithAsync(Mail("Selected"));
            var other = await account.CreateFolderAsync("S" + Guid.NewGuid().ToString("N"));
            // The new folder's first message gets the same UID as the one in folder, which the
            // next assertion confirms, so marking by UID alone would affect both.
            await MailService.Instance.AppendAsync(account.MailAccount, other.FullName, Mail("Same UID elsewhere"), read: false);
            await folder.LoadMessagesAsync();
            await other.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];
            Assert.Equal(message.Sid, ((MailMessageVM)other.ThreadMessages[0]).Sid);

            // Marks the message read by UID through its own folder; the other folder's message
            // with the same Sid must stay unread.
            await message.Folder.SetSeenMessageInProcess(message.MailMessageHeader.GetMessageUID());

            Assert.True(message.IsRead);
            await other.LoadMessagesAsync();
            Assert.False(((MailMessageVM)other.ThreadMessages[0]).IsRead);
        }

        [Fact]
        public async Task ReceivingPutsNewMailAtTheTopOfTheShownFolderWhichStays()
        {
            var (account, folder) = await FolderWithAsync(Mail("Earlier"));
            // Making it the selected folder lets the background task refresh this list in place.
            account.SelectedFolder = folder;
            await folder.LoadMessagesAsync();
            await MailService.Instance.AppendAsync(account.MailAccount, folder.FullName, Mail("Arrived"), read: false);

            var task = account.GetBackgroundTask();
            // One run of the account's background task picks up the newly appended message.
            await task.RunAsync();

            Assert.Equal(BackgroundTaskStatus.Success, task.Status);
            // The folder view model is not replaced by the refresh.
            Assert.Same(folder, account.GetMailFolderByPath(folder.FullName));
            Assert.Equal(new[] { "Arrived", "Earlier" }, folder.ThreadMessages.Cast<MailMessageVM>().Select(m => m.Subject));
            // Both messages were appended unread, so the total and unread counts are each 2.
            Assert.Equal((2, 2), (folder.TotalMessageCount, folder.UnreadCount));
        }

        [Fact]
        public async Task MessageDeletedOnTheServerMeanwhileLeavesTheList()
        {
            var (account, folder) = await FolderWithAsync(Mail("Gone"));
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];
            // Deletes directly through the service, without going through the view model.
            await MailService.Instance.DeleteMessagesAsync(account.MailAccount, folder.FullName, new[] { message.Sid });

            // Loading the vanished message throws MessageNotFoundException and also drops the
            // message from the list.
            await Assert.ThrowsAsync<MailKit.MessageNotFoundException>(() => message.LoadMailBodyAsync());
            Assert.Empty(folder.ThreadMessages);
        }

        [Fact]
        public async Task StarAndLabelAreSetAndTakenAwayOnTheServer()
        {
            var (_, folder) = await FolderWithAsync(Mail("Starred"));
            var label = (await new LabelVM().AddAsync(Color.Red, "Firm")).Label;
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];

            await message.SetFlaggedAsync(true);
            await message.SetLabelAsync(label, true);
            await folder.LoadMessagesAsync();
            var reread = (MailMessageVM)folder.ThreadMessages[0];
            Assert.True(reread.Flagged);
            // The label comes back from the server after a reload and is matched by Id.
            Assert.Equal(label.Id, Assert.Single(reread.Labels).Id);

            await reread.SetLabelAsync(label, false);
            await folder.LoadMessagesAsync();
            Assert.Empty(((MailMessageVM)folder.ThreadMessages[0]).Labels);
        }

        [Fact]
        public async Task SpamGoesToJunkAndACopyStaysBehind()
        {
            var subject = "Cheap bunkers " + Guid.NewGuid().ToString("N");
            var (account, folder) = await FolderWithAsync(Mail(subject));
            var other = await account.CreateFolderAsync("C" + Guid.NewGuid().ToString("N"));
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];

            // The copy is made first, because SetSpamAsync takes the message out of the folder, as
            // the final assertion shows.
            await message.CopyToAsync(other);
            await message.SetSpamAsync();

            var junk = account.GetFolder(MailFolderType.Junk);
            // Junk is searched by the unique subject, so only this run's message counts.
            await junk.SearchAsync(subject, null);
            Assert.Single(junk.ThreadMessages);
            await other.LoadMessagesAsync();
            Assert.Single(other.ThreadMessages);
            await folder.LoadMessagesAsync();
            Assert.Empty(folder.ThreadMessages);
        }

        [Fact]
        public async Task ThreadHoldsTheRepliesButNotOtherMessages()
        {
            var first = Mail("Fixture MV Ocean");
            // A fixed Message-Id lets the reply point at the first message through In-Reply-To and
            // References.
            first.MessageId = "fixture-1@ship.test";
            var reply = Mail("Re: Fixture MV Ocean");
            reply.InReplyTo = first.MessageId;
            reply.References.Add(first.MessageId);
            // The unrelated message sits between the two and must be left out of the thread.
            var (_, folder) = await FolderWithAsync(first, Mail("Unrelated"), reply);
            await folder.LoadMessagesAsync();
            // The reply was appended last, so it is the newest and is listed first.
            var newest = (MailMessageVM)folder.ThreadMessages[0];

            await newest.LoadThreadMessages();

            Assert.True(newest.HasThreadMessages);
            // Thread members are expected oldest first.
            Assert.Equal(new[] { "Fixture MV Ocean", "Re: Fixture MV Ocean" }, newest.ThreadMessageCollection.Cast<MailMessageVM>().Select(m => m.Subject));
        }

        [Fact]
        public async Task SourceIsTheMessageAsTheServerKeepsIt()
        {
            var (_, folder) = await FolderWithAsync(Mail("Source", "Laycan 1-5 Jan"));
            await folder.LoadMessagesAsync();

            // Returns the raw message text as stored, so header lines and body text both appear.
            var source = await ((MailMessageVM)folder.ThreadMessages[0]).GetSourceAsync();

            Assert.Contains("Subject: Source", source);
            Assert.Contains("Laycan 1-5 Jan", source);
        }

        [Fact]
        public async Task BodyIsDecodedAgainWithTheChosenEncoding()
        {
            // Registers the code page provider so that windows-1251 is available on .NET.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            var part = new TextPart("plain");
            // The text is encoded as windows-1251, but the part claims iso-8859-1, so default
            // decoding garbles it.
            part.SetText(System.Text.Encoding.GetEncoding("windows-1251"), "Судно открыто");
            part.ContentType.Charset = "iso-8859-1";
            var mail = Mail("Encoding");
            mail.Body = part;
            var (_, folder) = await FolderWithAsync(mail);
            await folder.LoadMessagesAsync();
            var message = (MailMessageVM)folder.ThreadMessages[0];

            await message.LoadMailBodyAsync();
            Assert.DoesNotContain("Судно", message.Body);
            // Passing a charset name decodes the same stored bytes again with that charset.
            await message.LoadMailBodyAsync("windows-1251");
            Assert.Contains("Судно открыто", message.Body);
        }
    }
}
