/*
 * Tests how the main window handles the analysis tab's references to mails and cards. A mail is
 * appended to a fresh folder and read back through ReadMmaMailsAsync. FindCardMailAsync must then
 * find it from the AccountSid and MessageId kept on the card, or through the form recorded when
 * the mail has no Message-ID. It returns null for an unknown id. A last test checks the CSV
 * export's header row and quoting for a tonnage card.
 */
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// What the main window does with the analysis tab's events, against Dovecot on this machine:
    /// the card's mail found for showing, replying and forwarding, and the cards exported to CSV.
    /// </summary>
    public class MmaTabEventsTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MmaTabEventsTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        /// <summary>The card's mail as the analysis read it from a new folder holding the mail.</summary>
        private async Task<(MailVM, CardMailInfo)> AnalysedMailAsync(MimeMessage message)
        {
            var account = new MailAccount();
            servers.FillIn(account);
            var mailVM = new MailVM();
            var accountVM = await mailVM.AddAccountAndApplyMmaAsync(account);
            var folder = await accountVM.CreateFolderAsync("M" + Guid.NewGuid().ToString("N"));
            await MailService.Instance.AppendAsync(account, folder.FullName, message);
            // The new folder holds only this mail, so the first analysed mail is the one appended.
            var mail = (await accountVM.ReadMmaMailsAsync(new[] { folder.FullName }))[0];
            // Only AccountSid and MessageId are kept, which are the two values the lookup
            // receives.
            return (mailVM, new CardMailInfo { AccountSid = mail.AccountSid, MessageId = mail.MessageId });
        }

        private static MimeMessage Mail(string subject)
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = "MV Fixture open Busan 20 Dec" } };
            message.From.Add(MailboxAddress.Parse("owner@ship.test"));
            message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            return message;
        }

        [Fact]
        public async Task CardMail_IsFoundByItsMessageId()
        {
            var (mailVM, mailInfo) = await AnalysedMailAsync(Mail("Tonnage offer"));

            var found = await mailVM.FindCardMailAsync(mailInfo);

            Assert.Equal("Tonnage offer", found.Subject);
        }

        [Fact]
        public async Task CardMail_WithoutMessageId_IsFoundByFolderAndSid()
        {
            var message = Mail("No id");
            // Without this header, the analysis has no Message-ID to record.
            message.Headers.Remove(HeaderId.MessageId);
            var (mailVM, mailInfo) = await AnalysedMailAsync(message);
            // The recorded id then contains a slash, the folder-and-sid form used in its place.
            Assert.Contains("/", mailInfo.MessageId);

            Assert.Equal("No id", (await mailVM.FindCardMailAsync(mailInfo)).Subject);
            // An unknown id on the same account gives null rather than throwing.
            Assert.Null(await mailVM.FindCardMailAsync(new CardMailInfo { AccountSid = mailInfo.AccountSid, MessageId = "gone@ship.test" }));
        }

        [Fact]
        public void Cards_AreExportedAsCsv()
        {
            // IMO and the open end date are left unset, so they should come out as empty cells.
            var card = new TonnageItem { VesselName = "Fixture", Dwt = 58000, Built = 2012, OpenDateStart = new DateTime(2026, 12, 20), Details = "Open Busan, prompt" };
            card.OpenArea.Add(new AreaItem { Name = "Busan" });

            var lines = CardCsvConverter.ToCsv(new List<ICardItem> { card });

            // Empty fields become empty cells, the open date is written year-month-day, and
            // Details is quoted because it contains a comma.
            Assert.Equal(new[] { "Vessel,DWT,Built,IMO,Open area,Open from,Open to,Details", "Fixture,58000,2012,,Busan,2026-12-20,,\"Open Busan, prompt\"" }, lines);
        }
    }
}
