/*
 * Tests a card's read, starred and memo marks, deleting and restoring cards, and listing mails
 * that wait for analysis, through the MMA page's request actions. A second fixture supplies mail
 * servers for the test that restores an inbox at start. Cards come from mails analysed directly
 * through the manager. Waiting mails come from AddMailAsync or from an inbox that is received
 * twice.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;
using MimeKit;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>A card's marks and deletes, and the mails that wait for the analysis, through MmaCardController.Run with the MMA page's requests, on the stand-in server (the mails on Dovecot).</summary>
    public class ReadTests : MmaPageTests, IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture mailServers;

        /// <summary>
        /// The base class takes the server fixture, and the mail-server fixture is kept for the
        /// inbox test at the end.
        /// </summary>
        public ReadTests(ServerFixture server, MailServersFixture mailServers) : base(server)
        {
            this.mailServers = mailServers;
        }

        [Fact]
        public async Task TonnageCard_IsMarkedReadStarredAndGivenAMemo_AndReadBackSo()
        {
            var mail = new MmaMail { MessageId = "<open-2@ship.test>", AccountSid = "chartering", Subject = "MV SEA LARK", Body = "MV SEA LARK 61,000 DWT open Busan 20 Dec", Date = new DateTime(2026, 12, 14) };
            var tonnage = (await viewModel.Manager.AnalyzeAsync(mail)).Tonnage[0];
            var card = new { tonnage = new { tonnage.Id } };

            // The three actions all take the card as an object carrying only its Id.
            await Ok("setTonnageCardRead", card);
            await Ok("setTonnageCardStarred", card);
            await Ok("setTonnageCardMemo", new { tonnage = new { tonnage.Id }, memo = "Owners firm till noon" });

            var read = await Ok("getTonnageCard", new { CardId = tonnage.Id });
            Assert.Equal((true, true, true), ((bool)read["Read"], (bool)read["Starred"], (bool)read["HasMemo"]));
            Assert.Equal("Owners firm till noon", (string)(await Ok("getTonnageCardDetails", card))["tonnage"]["Memo"]);
            // A second setTonnageCardStarred clears the star, so this action toggles the flag
            // rather than setting it.
            await Ok("setTonnageCardStarred", card);
            Assert.False((bool)(await Ok("getTonnageCard", new { CardId = tonnage.Id }))["Starred"]);
        }

        [Fact]
        public async Task CargoCard_IsStarredAsThePageSays()
        {
            var mail = new MmaMail { MessageId = "<coal-2@ship.test>", AccountSid = "chartering", Subject = "Coal", Body = "55,000 mt coal, loading Newcastle, laycan 19-23 Dec", Date = new DateTime(2026, 12, 14) };
            var cargo = (await viewModel.Manager.AnalyzeAsync(mail)).Cargo[0];

            await Ok("cargoCardStarredUpdate", new { CardId = cargo.Id, Starred = true });
            // The same call is sent twice. Because it states Starred explicitly, the card must
            // still be starred afterwards, unlike the toggle used for tonnage.
            await Ok("cargoCardStarredUpdate", new { CardId = cargo.Id, Starred = true });

            Assert.True((bool)(await Ok("getCargoCard", new { CardId = cargo.Id }))["Starred"]);
        }

        /// <summary>
        /// Each mail gets a new GUID id, and only the first tonnage card's id is returned.
        /// </summary>
        private async Task<int> Tonnage(string text)
            => (await viewModel.Manager.AnalyzeAsync(new MmaMail { MessageId = Guid.NewGuid().ToString("N"), Subject = text, Body = text, Date = new DateTime(2026, 12, 14) })).Tonnage[0].Id;

        [Fact]
        public async Task TonnageCards_AreDeletedByTheirIdsOrByTheirFilter_AndARankingFilterIsDeleted()
        {
            var alpha = await Tonnage("MV ALPHA 40,000 DWT open Ulsan 1 Jan");
            await Tonnage("MV BETA 60,000 DWT open Busan 2 Jan");
            var gamma = await Tonnage("MV GAMMA 75,000 DWT open Busan 3 Jan");

            // ALPHA is deleted by its id.
            await Ok("deleteTonnageFilterCards", new { FilterId = 1, Cards = new[] { new { Id = alpha } } });
            // Deleting by a 50,000 to 70,000 DWT filter removes one card. BETA at 60,000 falls
            // inside the range and GAMMA at 75,000 does not, while ALPHA, at 40,000 and already
            // deleted, is outside the range anyway.
            Assert.Equal(1, (int)(await Ok("deleteTonnageCardsFromFilter", new { filter = new { DwtMin = 50000, DwtMax = 70000 } }))["count"]);
            // An empty search then lists only GAMMA.
            Assert.Equal(gamma, (int)((JArray)(await Ok("searchTonnageCards", new { }))["Items"]).Single()["Id"]);

            var ranking = await Ok("saveTonnageRankingFilter", new { Filter = new { Name = "Coal" } });
            await Ok("deleteTonnageRankingFilter", new { FilterId = (int)ranking["Id"] });
            Assert.Empty((JArray)(await Ok("loadTonnageRankingFilters", new { }))["filters"]);
        }

        [Fact]
        public async Task CargoCards_AreDeletedAndRestored_AndGivenAMemo()
        {
            var mail = new MmaMail { MessageId = "<coal-3@ship.test>", Subject = "Coal", Body = "55,000 mt coal, loading Newcastle, laycan 19-23 Dec", Date = new DateTime(2026, 12, 14) };
            var cargo = (await viewModel.Manager.AnalyzeAsync(mail)).Cargo[0].Id;
            // The same payload serves both the delete and the restore.
            var cards = new { Cards = new[] { new { Id = cargo } }, Deleted = true };

            await Ok("cargoCardDelete", cards);
            // A deleted card drops out of the search count, and restoring it brings the count back
            // to 1.
            Assert.Equal(0, (int)(await Ok("searchCargoCards", new { }))["TotalCount"]);
            await Ok("restoreCardsDeleted", cards);
            Assert.Equal(1, (int)(await Ok("searchCargoCards", new { }))["TotalCount"]);

            await Ok("createCardMemo", new { CardId = cargo, Memo = "Charterers' last" });
            var content = await Ok("getCargoCardContent", new { CardId = cargo });
            // The card content returns the memo and, as Details, the body of the mail it came
            // from.
            Assert.Equal(("Charterers' last", mail.Body), ((string)content["Memo"], (string)content["Details"]));
        }

        [Fact]
        public async Task TheMailsThatWaitForTheAnalysis_AreListedByAccountNewestFirst_AndShownByTheirId()
        {
            await viewModel.Manager.AddMailAsync(new MmaMail { MessageId = "<wait-1@ship.test>", AccountSid = "chartering", Subject = "MV ALPHA", Body = "MV ALPHA 40,000 DWT open Ulsan 1 Jan", Sender = "owner@ship.test", Date = new DateTime(2026, 12, 14) });
            await viewModel.Manager.AddMailAsync(new MmaMail { MessageId = "<wait-2@ship.test>", AccountSid = "chartering", Subject = "MV BETA", Date = new DateTime(2026, 12, 15) });
            await viewModel.Manager.AddMailAsync(new MmaMail { MessageId = "<wait-3@ship.test>", AccountSid = "operations", Subject = "MV GAMMA", Date = new DateTime(2026, 12, 16) });

            // Two of the three waiting mails belong to chartering. With one mail per page, the
            // newest one, wait-2, comes first, and the total is 2.
            var listed = await Ok("searchUnanalyzedMails", new { AccountSid = "chartering", FetchCount = 1 });
            Assert.Equal((2, "<wait-2@ship.test>"), ((int)listed["TotalCount"], (string)((JArray)listed["Items"]).Single()["Sid"]));
            // Passing the first item's ReceivedDate as BeforeReceivedDate gives the next older
            // mail. Its subject and sender come from the mail added first.
            var older = (JArray)(await Ok("searchUnanalyzedMails", new { AccountSid = "chartering", FetchCount = 1, BeforeReceivedDate = listed["Items"][0]["ReceivedDate"] }))["Items"];
            Assert.Equal(("MV ALPHA", "owner@ship.test"), ((string)older.Single()["Subject"], (string)older[0]["FromEmail"]));

            var mail = await Ok("mmaUnanalyzedMail", new { AccountSid = "chartering", MailSid = (string)older[0]["Sid"] });
            Assert.Equal("MV ALPHA 40,000 DWT open Ulsan 1 Jan", (string)mail["Details"]);
            // Asking for a mail under an account it does not belong to gives null Details.
            Assert.Null((string)(await Ok("mmaUnanalyzedMail", new { AccountSid = "operations", MailSid = "<wait-1@ship.test>" }))["Details"]);
        }

        /// <summary>Two waiting mails of one date, a page of one: Older lists the other.</summary>
        [Fact]
        public async Task WaitingMailsOfOneDate_AreEachListedByOlder()
        {
            foreach (var id in new[] { "<same-1@ship.test>", "<same-2@ship.test>" })
                await viewModel.Manager.AddMailAsync(new MmaMail { MessageId = id, AccountSid = "brokers", Subject = id, Date = new DateTime(2026, 12, 14, 9, 0, 0) });

            var first = (JArray)(await Ok("searchUnanalyzedMails", new { AccountSid = "brokers", FetchCount = 1 }))["Items"];
            // Both mails have the same received time, so the date alone cannot page past the
            // first. BeforeSid breaks the tie.
            var older = (JArray)(await Ok("searchUnanalyzedMails", new { AccountSid = "brokers", FetchCount = 1, BeforeReceivedDate = first[0]["ReceivedDate"], BeforeSid = first[0]["Sid"] }))["Items"];

            // The ids are sorted before comparing, so the check holds whichever mail comes first,
            // as long as each appears once.
            Assert.Equal(new[] { "<same-1@ship.test>", "<same-2@ship.test>" }, first.Concat(older).Select(m => (string)m["Sid"]).OrderBy(s => s));
        }

        [Fact]
        public async Task TheInboxOfAnAccountRestoredAtStart_AndItsNewMail_WaitForTheAnalysis_EachMailOnce()
        {
            var account = new MailAccount();
            mailServers.FillIn(account);
            // Adding the account applies it to the analysis, and the inbox's full name is where
            // the mails below are delivered.
            var inbox = (await new MailVM().AddAccountAndApplyMmaAsync(account)).GetFolder(MailFolderType.Inbox).FullName;
            // Appends a plain-text message to the inbox on the mail server, with a body of the
            // subject followed by a DWT figure.
            async Task Deliver(string subject)
            {
                var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = subject + " 40,000 DWT" } };
                message.From.Add(MailboxAddress.Parse("owner@ship.test"));
                await MailService.Instance.AppendAsync(account, inbox, message);
            }
            await Deliver("MV ALPHA");
            // The options are saved as if by an earlier run, naming this account as analysed.
            OptionStore.Save(MmaManagerVM.AccountOptionName, new MmaAccountOption { AnalyzedAccounts = { account.Sid } });

            // The program starts again: the options restore the account, and the mail is read.
            viewModel.FollowAnalyzedAccounts();
            var mail = new MailVM();
            await mail.LoadAsync();
            // After FollowAnalyzedAccounts and a fresh MailVM load, the mail delivered before the
            // restart is waiting.
            Assert.Equal("MV ALPHA", viewModel.Manager.FindPendingMails(account.Sid).Single().Subject);

            await Deliver("MV BETA");
            Assert.True(await mail.MailAccounts.Single().ReceiveAsync());
            // Receiving twice must not queue BETA twice. Pending mails list each subject once,
            // ALPHA before BETA.
            Assert.True(await mail.MailAccounts.Single().ReceiveAsync());
            Assert.Equal(new[] { "MV ALPHA", "MV BETA" }, viewModel.Manager.FindPendingMails(account.Sid).Select(m => m.Subject));
        }
    }
}
