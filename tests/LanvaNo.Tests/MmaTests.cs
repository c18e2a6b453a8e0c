/*
 * Tests mail analysis through the MMA page's request actions and the view model's own methods. The
 * tests cover analysing mails from a real inbox and matching a tonnage card to cargo and TC cards
 * by DWT and date ranges. They also cover TC and tonnage filters, card marks, the licence server
 * refusing analysis, analysed accounts chosen in the options, the options' thread criterion and
 * matching ranges, saving contacts from a card, vessel history, AIS vessel searches, and a
 * controller with no analysis view model. Most tests feed mails through the Analyze helper, which
 * gives every mail the same date and a new id.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;
using MimeKit;
using Newtonsoft.Json.Linq;
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// Mail analysis through MmaCardController.Run with the MMA page's requests, on the stand-in
    /// server. Each test signs in as a new user, so the server's analysis state starts empty.
    /// </summary>
    public class MmaTests : MmaPageTests, IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture mailServers;
        /// <summary>
        /// A single date is shared by every mail, so open dates without a year, such as "20-22
        /// Dec", are read in that mail's year.
        /// </summary>
        private static readonly DateTime MailDate = new DateTime(2026, 12, 14, 9, 0, 0);

        public MmaTests(ServerFixture server, MailServersFixture mailServers) : base(server)
        {
            this.mailServers = mailServers;
        }

        /// <summary>
        /// Every mail gets a new GUID message id, so the same text analysed twice yields separate
        /// cards.
        /// </summary>
        private Task<MmaAnalysisResult> Analyze(string subject, string body)
            => viewModel.Manager.AnalyzeAsync(new MmaMail { MessageId = Guid.NewGuid().ToString("N"), AccountSid = "chartering", Subject = subject, Body = body, Sender = "owner@example.com", Date = MailDate });

        [Fact]
        public async Task MailsOnTheAccountsServer_AreReadIntoATonnageCard_ThatMatchesTheCargoItCanCarry()
        {
            var register = new MailAccountRegisterVM();
            mailServers.FillIn(register.MailAccount);
            var account = await new MailVM().AddAccountAndApplyMmaAsync(register.MailAccount);
            var inbox = account.GetFolder(MailFolderType.Inbox).FullName;
            foreach (var (subject, body) in new[] {
                ("MV OCEAN STAR open Busan", "MV OCEAN STAR 58,000 DWT built 2012\nopen Busan 20-22 Dec"),
                ("Coal ex Newcastle", "55,000 mt coal, loading Newcastle, discharging Busan, laycan 19-23 Dec"),
                ("Iron ore", "70,000 mt iron ore, loading Santos, laycan 19-23 Dec"),
                ("TC request", "TC 57,000 dwt, delivery Singapore, redelivery Japan, 30-45 days") })
            {
                var message = new MimeMessage { Subject = subject, Date = MailDate, Body = new TextPart("plain") { Text = body } };
                message.From.Add(MailboxAddress.Parse("owner@ship.test"));
                message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
                // All four messages are appended to the account's inbox on the mail server before
                // the analysis is applied.
                await MailService.Instance.AppendAsync(account.MailAccount, inbox, message);
            }

            var told = new List<string>();
            viewModel.PropertyChanged += (sender, e) => told.Add(e.PropertyName);
            // Applying the extension returns false, since the licence check refuses it. The
            // account is still followed, the four inbox mails wait as incoming with none analysed,
            // and AnalysisFinished is raised.
            Assert.False(await account.AppyExtensionToMmaIfLicensed(saveIfApplied: true, new List<string> { inbox }));
            Assert.Equal((account.MailAccount.Sid, 4, 0), (viewModel.Manager.AccountSids.Single(), viewModel.IncomingMessageCount, viewModel.MessageCount));
            Assert.Contains(MmaManagerVM.AnalysisFinished, told);

            // Behind the licence check: the analysis reads the account's mails as it takes them.
            var results = new Dictionary<string, MmaAnalysisResult>();
            // Each mail read from the inbox is analysed directly and keyed by its subject.
            foreach (var mail in await account.ReadMmaMailsAsync(new[] { inbox }))
                results[mail.Subject] = await viewModel.Manager.AnalyzeAsync(mail);
            var tonnage = results["MV OCEAN STAR open Busan"].Tonnage.Single();
            var cargo = results["Coal ex Newcastle"].Cargo.Single();
            var tc = results["TC request"].Tc.Single();

            var card = await Ok("getTonnageCard", new { CardId = tonnage.Id });
            Assert.Equal(("OCEAN STAR", 58000, "Busan"), ((string)card["VesselName"], (int)card["Dwt"], (string)card["OpenArea"][0]["Name"]));
            // The open date start is the first day of the "20-22 Dec" range.
            Assert.Equal(new DateTime(2026, 12, 20), (DateTime)card["OpenDateStart"]);

            // The tonnage card is 58,000 DWT. With DwtRange 5000, the 55,000 mt coal cargo differs
            // by 3,000 and matches, while the 70,000 mt ore, 12,000 off, does not.
            var matched = (JArray)await Ok("searchMatchedCargoCards", new { CardId = tonnage.Id, DwtRange = 5000, DateRange = 3 });
            Assert.Equal(cargo.Id, (int)matched.Single()["Card"]["Id"]);
            Assert.Equal(("Cargo", "coal"), ((string)matched[0]["CardType"], (string)matched[0]["Title"]));

            // With DwtRange 1000, the 3,000 difference to the coal cargo is too large, so nothing
            // matches.
            var tooLarge = (JArray)await Ok("searchMatchedCargoCards", new { CardId = tonnage.Id, DwtRange = 1000, DateRange = 3 });
            Assert.Empty(tooLarge);

            // The TC request at 57,000 DWT is 1,000 off the vessel, so it matches within 5,000.
            var tcMatched = (JArray)await Ok("searchMatchedTcCards", new { CardId = tonnage.Id, DwtRange = 5000, DateRange = 3 });
            Assert.Equal(("Tc", tc.Id), ((string)tcMatched.Single()["CardType"], (int)tcMatched[0]["Card"]["Id"]));
        }

        [Fact]
        public async Task TcFilter_IsCreatedRenamedMovedSavedAndDeleted()
        {
            var parent = await Ok("createTcFilter", new { filter = new { Name = "Pacific" } });
            var child = await Ok("createTcFilter", new { filter = new { Name = "Japan" } });
            int parentId = (int)parent["filter"]["Id"], childId = (int)child["filter"]["Id"];

            var renamed = await Ok("renameTcFilter", new { filter = new { Id = childId, Name = "Japan redelivery" } });
            Assert.Equal("Japan redelivery", (string)renamed["filter"]["Name"]);

            await Ok("moveTcFilter", new { filter = new { Id = childId }, filterParent = new { Id = parentId } });
            var tree = (JArray)await Ok("getFilterTree");
            // The tree identifies nodes by FilterUid, while the available list below uses Id. The
            // child is found under both names with the parent as FilterParentUid.
            Assert.Equal(parentId, (int)tree.Single(n => (int)n["FilterUid"] == childId)["FilterParentUid"]);
            var nodes = (JArray)await Ok("getAvailableTcFilterList");
            Assert.Equal(("Japan redelivery", parentId), ((string)nodes.Single(n => (int)n["Id"] == childId)["Name"], (int)nodes.Single(n => (int)n["Id"] == childId)["FilterParentUid"]));

            // This is sent through Send rather than Ok. Moving the parent under its own child must
            // answer result false.
            var underItself = await Send("moveTcFilter", new { filter = new { Id = parentId }, filterParent = new { Id = childId } });
            Assert.False((bool)underItself["result"]);

            var saved = await Ok("saveTcFilter", new { filter = new { Id = childId, Name = "Japan redelivery", DurationMin = 30, DurationMax = 60 } });
            Assert.Equal((childId, 60), ((int)saved["filter"]["Id"], (int)saved["filter"]["DurationMax"]));
            await Ok("setTcFilterUseAlarm", new { filter = new { Id = childId }, isUseAlarm = true });
            // Saving and setting the alarm keep the tree at two filters.
            Assert.Equal(2, ((JArray)await Ok("getFilterTree")).Count);

            await Ok("deleteTcFilter", new { filter = new { Id = parentId } });
            // Deleting the parent leaves an empty tree, so the child is removed with it.
            Assert.Empty((JArray)await Ok("getFilterTree"));
        }

        [Fact]
        public async Task TonnageCards_AreFoundByTheirFilterAndWords_AndTheFilterIsKept()
        {
            // The vessels are 78,000 DWT at Busan, 33,000 DWT at Busan and 81,000 DWT at Santos.
            // Only the first and third lie within the 60,000 to 85,000 filter.
            var panamax = (await Analyze("MV OCEAN STAR", "MV OCEAN STAR 78,000 DWT open Busan 20-22 Dec")).Tonnage.Single();
            await Analyze("MV RIVER JADE", "MV RIVER JADE 33,000 DWT open Busan 18 Dec");
            await Analyze("MV GOLDEN BAY", "MV GOLDEN BAY 81,000 DWT open Santos 2027-01-10");

            var created = await Ok("createTonnageFilter", new { filter = new { Name = "Panamax", DwtMin = 60000, DwtMax = 85000 } });
            var filter = await Ok("loadTonnageFilter", new { filter = new { Id = (int)created["filter"]["Id"] } });
            Assert.Equal(("Panamax", 60000), ((string)filter["filter"]["Name"], (int)filter["filter"]["DwtMin"]));
            Assert.Equal(85000, (int)((JArray)await Ok("getAllMmaTonnageFilter")).Single()["DwtMax"]);

            // The keyword has surrounding spaces and is lower case, yet it still matches Busan. Of
            // the two cards in range, only the Busan one is found.
            var found = await Ok("searchTonnageCards", new { Filter = filter["filter"], Keyword = "  busan ", PageNumber = 1, FetchCount = 10 });
            Assert.Equal(panamax.Id, (int)((JArray)found["Items"]).Single()["Id"]);
            // Without a keyword, both cards in the DWT range count.
            Assert.Equal(2, (int)(await Ok("searchTonnageCards", new { Filter = filter["filter"] }))["TotalCount"]);

            await Ok("clearTonnageNewCard");
            // After clearTonnageNewCard, the card found above reads as read.
            Assert.True((bool)(await Ok("getTonnageCard", new { CardId = panamax.Id }))["Read"]);

            await Ok("deleteTonnageFilter", new { filter = new { Id = (int)created["filter"]["Id"] } });
            Assert.Empty((JArray)(await Ok("loadTonnageFilters"))["filters"]);
        }

        [Fact]
        public async Task TcCard_IsReadStarredGivenAMemoAndDeleted()
        {
            var tc = (await Analyze("TC request", "TC 57,000 dwt, delivery Singapore, redelivery Japan, 30-45 days")).Tc.Single();
            var card = new { tc = new { Id = tc.Id } };

            await Ok("setTcCardRead", card);
            await Ok("setTcCardStarred", card);
            await Ok("setTcCardMemo", new { tc = new { Id = tc.Id }, memo = "Ask for the owners' ideas" });
            var details = (await Ok("getTcCardDetails", card))["tc"];
            Assert.Equal((true, true, "Ask for the owners' ideas"), ((bool)details["Card"]["Read"], (bool)details["Card"]["Starred"], (string)details["Memo"]));
            // The delivery area and the lower bound of "30-45 days" are read from the TC mail.
            Assert.Equal(("Singapore", 30), ((string)details["Card"]["DeliveryArea"][0]["Name"], (int)details["Card"]["DurationMin"]));

            await Ok("setTcCardsDeleted", new { tcIds = new[] { tc.Id } });
            // After the delete, a search with an empty filter lists nothing.
            Assert.Empty((JArray)(await Ok("searchTcCards", new { Filter = new { } }))["list"]);
        }

        [Fact]
        public async Task StartingTheAnalysis_AndTheFreeTrial_AreRefusedByTheLicenceServer_AndMailsWait()
        {
            // The licence server refuses both starting the analysis and the free trial, and the
            // trial is not marked as used.
            Assert.False(await viewModel.StartAnalysisAsync());
            var (trial, _) = await viewModel.GetFreeTrialAsync();
            Assert.False(trial.IsSuccess || viewModel.IsFreeTrialUsed);

            // A mail can still be added while the analysis is refused. It waits as incoming, and
            // none are counted as analysed.
            await viewModel.Manager.AddMailAsync(new MmaMail { MessageId = "m1", Subject = "MV ALPHA", Body = "MV ALPHA 40,000 DWT open Ulsan 1 Jan", Date = MailDate });

            Assert.Equal((1, 0), (viewModel.IncomingMessageCount, viewModel.MessageCount));
            // The DWT presets are set for the signed-in user, and getInitialData must report them
            // together with the Refused status.
            DwtOptionVM.GetInstance(MessageCore.User.Current.UserLoginID).DwtItems = new List<DwtItem> { new DwtItem { Name = "Supramax", Minimum = 50000, Maximum = 60000 } };
            var status = await Ok("getInitialData");
            Assert.Equal("Refused", (string)status["Status"]["Code"]);
            Assert.Equal(("Supramax", 60000), ((string)status["DwtPresets"][0]["Name"], (int)status["DwtPresets"][0]["Maximum"]));
            // The waiting mail was never analysed, so its vessel has no history.
            Assert.Empty((JArray)await Ok("searchHistoryVessels", new { VesselName = "ALPHA" }));
        }

        [Fact]
        public async Task TheTabsAnalyze_IsRefusedWithoutAnAppliedAccount_ThenForTheAccountCheckedInTheOptions_ByTheLicenceServer()
        {
            viewModel.FollowAnalyzedAccounts();
            // With no applied account, analysing must throw NoAnalyzableAccountsException.
            await Assert.ThrowsAsync<MmaManagerVM.NoAnalyzableAccountsException>(() => viewModel.MmaCardAnalyze(true));

            // An existing account is added to the active store so the options page lists it as an
            // analyser account.
            MailStore.Active.Accounts.Add(new MailAccount { EmailAddress = "chartering@localhost", IsNew = false });
            var options = new OptionVM(new MailVM(), null);
            await options.Load();
            var account = options.AnalyzerAccounts.Single();
            account.IsChecked = true;
            // Checking the account and handling the click before saving makes it the analysed
            // account.
            options.SelectionChecked_Click(account);
            await options.SaveMmaAccountOption();

            // Analysing the checked account is refused by the licence server, so it returns false.
            // The initial data lists that account, shows Refused, and holds no analysis.
            Assert.False(await viewModel.MmaCardAnalyze(true));
            var initial = await Ok("getInitialData");
            Assert.Equal((account.Sid, "Refused"), ((string)initial["MailAccounts"].Single()["Sid"], (string)initial["Status"]["Code"]));
            Assert.False((bool)initial["Analysis"]["HasValue"]);
        }

        [Fact]
        public async Task TheOptionsThreadCriterion_IsToldWhenItChanges_AndTheMatchingStartsFromTheOptionsRanges()
        {
            viewModel.FollowThreadCriteria();
            var told = 0;
            viewModel.TonnageThreadCriteriaChanged += (sender, e) => told++;
            var options = new OptionVM(new MailVM(), null);
            await options.Load();

            options.AnalysisOption.TonnageThreadCriteria = LanvaNo.Types.Mma.TonnageThreadCriteria.VesselNameAndOpenDate;
            // Only the first save changes the thread criterion. The second changes
            // CardSavingPeriod, so TonnageThreadCriteriaChanged is raised once.
            await options.SaveMmaOperationOption();
            options.AnalysisOption.CardSavingPeriod = 24;
            await options.SaveMmaOperationOption();
            Assert.Equal(1, told);

            options.MatchingOption.DwtOrQuantityRange = 5;
            options.MatchingOption.DateRange = 7;
            await options.SaveMmaMatchingOption();
            // The options range of 5 is returned as 5000, and the date range of 7 is returned
            // unchanged.
            Assert.Equal((5000, 7), viewModel.GetMatchingRanges());
        }

        [Fact]
        public async Task ACardsAddresses_AreSavedAsContacts_KnownOnesRenamedOnlyWhenOverwriting()
        {
            var book = new LanvaNo.ViewModel.Contacts.AddressBookVM();
            // One address already exists in the book under the name Ops.
            await book.CreateContact(new LanvaNo.Types.Contacts.Contact { Pid = "ops@owner.example", Name = "Ops" }, null);

            // Without overwriting, the new address is added with the company name, and the known
            // one keeps the name Ops.
            await viewModel.SaveExtractContactDataToAddressBook("Owner Ltd", new List<string> { "ops@owner.example", "chart@owner.example" }, MmaManagerVM.INFO_EMAIL_CAPTION, "", false, null, null, "", "", book);
            Assert.Equal(new[] { ("chart@owner.example", "Owner Ltd"), ("ops@owner.example", "Ops") },
                (await book.GetContacts(null)).Select(c => (c.Pid, c.Name)).OrderBy(c => c.Pid));

            // With overwrite set to true, the known address takes the company name.
            await viewModel.SaveExtractContactDataToAddressBook("Owner Ltd", new List<string> { "ops@owner.example" }, MmaManagerVM.INFO_EMAIL_CAPTION, "", true, null, null, "", "", book);
            Assert.Equal("Owner Ltd", (await book.GetContacts(null)).Single(c => c.Pid == "ops@owner.example").Name);
        }

        [Fact]
        public async Task TonnageHistory_ListsAVesselsOpenings_NewestFirst_AndUnknownRequestsAreRefused()
        {
            await Analyze("MV BETA", "MV BETA 63,500 DWT open Qingdao 2026-12-18");
            // The second mail is dated five days later, with a later open at another port.
            await viewModel.Manager.AnalyzeAsync(new MmaMail { MessageId = "later", Subject = "MV BETA", Body = "MV BETA 63,500 DWT open Kaohsiung 2027-01-04", Date = MailDate.AddDays(5) });

            // A partial lower-case name finds the vessel, which is listed by its name without the
            // prefix.
            Assert.Equal("BETA", (string)((JArray)await Ok("searchHistoryVessels", new { VesselName = "bet" })).Single());
            var openings = (JArray)await Ok("searchOpenHistories", new { VesselName = "BETA" });
            // The openings come newest mail first: Kaohsiung from the later mail, then Qingdao.
            Assert.Equal(new[] { "Kaohsiung", "Qingdao" }, openings.Select(o => (string)o["OpenArea"]));

            // An unknown action answers result false.
            Assert.False((bool)(await Send("noSuchAction", null))["result"]);
        }

        [Fact]
        public async Task AisVessels_AreFoundByTheFiltersDwtAndTypeGroup_OrAllOnTheFullMap()
        {
            // Three vessels are reported at one position, with 180,000, 82,000 and 75,000 DWT.
            foreach (var (imo, name, dwt, shipType) in new[] { (9300001, "CAPE ORCHID", 180000.0, 70), (9300002, "KAMSAR SUN", 82000.0, 71), (9300003, "NORDIC TIDE", 75000.0, 80) })
                await WebClient.GetInstance().PostAsync<bool>("api/mma/ais/report", new { vessel = new { Imo = imo, VesselName = name, Dwt = dwt, MarketType = shipType, Speed = 12.5, Course = 90, Position = new { Latitude = 35.1, Longitude = 129.0 } } });

            // The DWT range excludes the 180,000 vessel. Of the two left, only KAMSAR SUN comes
            // back with the group Cargo.
            var panamax = await Ok("searchAisVessels", new { Filter = new { DwtMin = 60000, DwtMax = 100000, VesselType = "Cargo" } });
            var vessel = ((JArray)panamax["Items"]).Single();
            Assert.Equal(("KAMSAR SUN", "Cargo", 35.1), ((string)vessel["VesselName"], (string)vessel["VesselTypeGroup"], (double)vessel["Latitude"]));
            // The full map counts all three vessels, including the one outside the DWT range, so
            // that search does not apply the filter's DWT bounds.
            Assert.Equal(3, (int)(await Ok("searchAisFullMapVessels", new { Filter = new { DwtMin = 60000, DwtMax = 100000 } }))["TotalCount"]);
        }

        [Fact]
        public async Task WithoutTheAnalysis_CardRequestsAnswerAnEmptyCard()
        {
            // With no master analysis view model set, the new controller has nothing to read cards
            // from.
            ViewModelSource.SetMasterViewModel<MmaManagerVM>(null);
            var fresh = new MmaCardController();
            var request = new JObject { ["id"] = "1", ["action"] = "getTonnageCard", ["data"] = new JObject { ["CardId"] = 1 } };

            // The request is a raw JSON string with id, action and data, sent through the
            // dispatcher with the controller's Run method.
            var answer = JObject.Parse(await ApiRequestDispatcher.DispatchAsync(request.ToString(), fresh.Run));

            Assert.True((bool)answer["result"]);
            // The answer still reports success, with an empty card whose Id is 0.
            Assert.Equal(0, (int)answer["data"]["Id"]);
        }
    }
}
