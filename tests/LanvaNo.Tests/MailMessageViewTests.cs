/*
 * Exercises what the message view does for its page: reading the body, saving the message as an
 * .eml file, making a card from it, keeping a memo and answering a calendar invitation. Every test
 * starts from InvitationAsync, which appends one unread multipart message to a fresh folder and
 * loads that folder's list. The message holds HTML, a text attachment and a text/calendar part.
 * The tests then call the message view model in the order the page's requests would, and read the
 * results back from the server or the local card store.
 */
using Jaldevo.App.Web;
using LanvaNo.Card.Records;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// The message view's jobs (MailMessageBrowserControl): what its page's requests ask of the
    /// message, as the control asks it, against Dovecot on this machine.
    /// </summary>
    public class MailMessageViewTests : IClassFixture<MailServersFixture>
    {
        /// <summary>
        /// An iCalendar REQUEST with a single event whose organizer is the fixture's user, so an
        /// answer to it is delivered back to the same inbox.
        /// </summary>
        private const string Invitation = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:fixture-1\r\n"
            + "DTSTART:20261220T090000Z\r\nDTEND:20261220T100000Z\r\nSUMMARY:Fixture call\r\nORGANIZER:mailto:" + MailServersFixture.User + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        private readonly MailServersFixture servers;

        public MailMessageViewTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        /// <summary>An account with a new folder holding one HTML invitation with an attachment; the folder's list read.</summary>
        private async Task<(MailAccountVM, MailFolderVM, MailMessageVM)> InvitationAsync()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            var accountVM = await new MailVM().AddAccountAndApplyMmaAsync(account);
            var folder = await accountVM.CreateFolderAsync("V" + Guid.NewGuid().ToString("N"));
            var builder = new BodyBuilder { HtmlBody = "<p>Panamax <b>open</b> Busan</p>" };
            builder.Attachments.Add("position.txt", new byte[] { 7, 8 });
            var mail = new MimeMessage { Subject = "Fixture call" };
            mail.From.Add(MailboxAddress.Parse(MailServersFixture.User));
            mail.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            // The builder's body is a multipart because it has an attachment, so the calendar part
            // can be added to it directly.
            var body = (Multipart)builder.ToMessageBody();
            body.Add(new TextPart("calendar") { Text = Invitation });
            mail.Body = body;
            // Appended unread, so that marking it read can be observed later.
            await MailService.Instance.AppendAsync(account, folder.FullName, mail, read: false);
            await folder.LoadMessagesAsync();
            return (accountVM, folder, (MailMessageVM)Assert.Single(folder.ThreadMessages));
        }

        [Fact]
        public async Task PageReadsTheMessageAndItIsMarkedReadOnTheServer()
        {
            var (_, folder, message) = await InvitationAsync();

            // The page's context request (GetMessageContext), then its body request (GetMessageBody).
            await message.LoadMailBody(true);
            // Fetching members and marking read run together; the read flag is then checked on the
            // server by reloading the list.
            await Task.WhenAll(message.FetchMembers(), message.MarkAsRead());
            var body = await message.LoadBodyAsync();

            Assert.True(body.IsHtml);
            Assert.Contains("<b>open</b>", body.Html);
            Assert.Equal("position.txt", Assert.Single(body.Attachments).Name);
            // The calendar text is exposed separately from the HTML.
            Assert.Contains("Fixture call", body.CalendarText);
            await folder.LoadMessagesAsync();
            Assert.True(((MailMessageVM)Assert.Single(folder.ThreadMessages)).IsRead);
        }

        [Fact]
        public async Task MessageSavedAsEmlFileIsReadFromTheFile()
        {
            var (_, _, message) = await InvitationAsync();
            await message.LoadMailBody(false);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            // Writes the loaded MIME message to disk; EmlFileVM then reads it back without the
            // server.
            await message.Message.WriteToAsync(path);
            var file = new LanvaNo.ViewModel.EmlFile.EmlFileVM(path);

            var body = await file.LoadBodyAsync();

            Assert.Equal("Fixture call", file.Subject);
            Assert.Contains("<b>open</b>", body.Html);
            Assert.Equal(new byte[] { 7, 8 }, Assert.Single(body.Attachments).Data);
        }

        [Fact]
        public async Task CardMadeFromTheMailIsStoredLinkedToIt()
        {
            var (_, _, message) = await InvitationAsync();
            await message.LoadMailBody(false);
            // A card store in its own temp directory keeps records from other runs out of
            // GetRecords.
            var manager = new CardManager(new CardStore(Path.Combine(Path.GetTempPath(), "lanvano-mailcards-" + Guid.NewGuid().ToString("N"))));
            var handlers = new CardApiHandlers(new CardPageVM(new CardManagerVM(manager), new UIDispatcher()));
            var request = new ApiParams("CreateCard", JObject.FromObject(new { card = new { vesselName = "Fixture Star", dwt = 76000 } }));

            // The mail info taken from the message is what links the stored record to the account
            // Sid and Message-Id checked below.
            await handlers.CreateCard(request, CardType.Tonnage, message.CreateCardMailInfo());

            var record = Assert.Single(manager.GetRecords(CardType.Tonnage));
            Assert.Equal(message.Folder.Account.MailAccount.Sid, record.MailAccountSid);
            Assert.Equal(message.Message.MessageId, record.MailMessageId);
        }

        [Fact]
        public async Task MemoStaysWithTheMessageUntilEmptied()
        {
            var (_, folder, message) = await InvitationAsync();

            // After the save, the list is reloaded to show that the memo survives as the new
            // item's Alarm value.
            await message.SaveMemoAsync("Call owners");
            await folder.LoadMessagesAsync();
            var again = (MailMessageVM)Assert.Single(folder.ThreadMessages);
            Assert.Equal("Call owners", again.Alarm);
            // Emptying the memo through the reloaded item must also leave Memo null on the first
            // instance.
            await again.SaveMemoAsync("");

            Assert.Null(message.Memo);
        }

        [Fact]
        public async Task AcceptedInvitationIsAnsweredToTheOrganizerAndRecorded()
        {
            var (account, _, message) = await InvitationAsync();
            await message.LoadMailBody(false);
            // ParseSchedule reads the calendar from the loaded body; HasOrganizer must hold before
            // any reply is sent.
            var schedule = MailMessageAgendaReplyUtility.ParseSchedule(message.MailBody);
            Assert.True(MailMessageAgendaReplyUtility.HasOrganizer(schedule));

            // SendReplyAsync mails the answer to the organizer, and ReplyAgendaResponse records
            // the status on the message so GetReplyStatus can report it.
            await MailMessageAgendaReplyUtility.SendReplyAsync(account.MailAccount, schedule, ScheduleReplyStatus.Accepted);
            await MailMessageAgendaReplyUtility.ReplyAgendaResponse(message, ScheduleReplyStatus.Accepted);

            Assert.Equal(ScheduleReplyStatus.Accepted, MailMessageAgendaReplyUtility.GetReplyStatus(message.MailBody));
            var inbox = account.GetFolder(MailFolderType.Inbox);
            // Polls up to 50 times at 100 ms, reloading the inbox until the reply with the
            // "Accepted: " subject appears.
            for (var i = 0; i < 50 && !inbox.ThreadMessages.OfType<MailMessageVM>().Any(m => m.Subject == "Accepted: Fixture call"); i++)
            {
                await Task.Delay(100);
                await inbox.LoadMessagesAsync();
            }
            var reply = inbox.ThreadMessages.OfType<MailMessageVM>().First(m => m.Subject == "Accepted: Fixture call");
            await reply.LoadMailBody(false);
            // The reply's calendar must carry PARTSTAT=ACCEPTED, the iCalendar participation
            // status.
            Assert.Contains("PARTSTAT=ACCEPTED", reply.MailBody.CalendarText);
        }
    }
}
