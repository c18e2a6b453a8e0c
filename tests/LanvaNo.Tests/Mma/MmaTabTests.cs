/*
 * Tests the MMA tab's card commands and its backup import. Saving an analysed tonnage card must
 * create exactly one tonnage record in a separate card store, with the vessel, DWT and source mail
 * copied over. Importing a backup file must restore the analysed accounts, the TC and tonnage
 * ranking filters and a user region. The accounts must hold even after the options page is saved.
 * A missing file must throw.
 */
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Types.Area;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Mail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The MMA tab's card commands (MmaManagerControl.CardActions) and its import on the analysis, on the stand-in server.</summary>
    public class MmaTabTests : MmaPageTests
    {
        public MmaTabTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task SaveToCardManager_SavesTheTonnageCardAsANewCardOfTheCardManager_LinkedToItsMail()
        {
            var mail = new MmaMail { MessageId = "<open-1@ship.test>", AccountSid = "chartering", Subject = "MV OCEAN STAR", Body = "MV OCEAN STAR 58,000 DWT open Busan 20-22 Dec", Sender = "owner@ship.test", Date = new DateTime(2026, 12, 14) };
            var tonnage = (await viewModel.Manager.AnalyzeAsync(mail)).Tonnage.Single();
            // Each run uses its own temporary folder named with a new GUID, so the records read
            // below come only from this test.
            var manager = new CardManager(new CardStore(Path.Combine(Path.GetTempPath(), "lanvano-mmatab-" + Guid.NewGuid().ToString("N"))));
            int? created = null;
            // The id from CardCreated is kept so the saved record can be checked as the card that
            // was announced.
            manager.CardCreated += (s, e) => created = e.CardId;

            await viewModel.SaveToCardManager("Tonnage", tonnage.Id, manager);

            var saved = (TonnageRecord)manager.GetRecords(CardType.Tonnage).Single();
            // The "MV" prefix is dropped from the vessel name, and "58,000 DWT" is stored as
            // 58000.
            Assert.Equal((created, "OCEAN STAR", 58000), ((int?)saved.Id, saved.VesselName, saved.Dwt));
            // The record keeps the account and message id of its source mail.
            Assert.Equal(("chartering", "<open-1@ship.test>"), (saved.MailAccountSid, saved.MailMessageId));
            // Saving a tonnage card must add nothing under the cargo type.
            Assert.Empty(manager.GetRecords(CardType.Cargo));
        }

        [Fact]
        public async Task AnImport_KeepsItsAccountsThroughTheNextOptionsSave_AndAddsItsFiltersAndRegions_ABadPathThrows()
        {
            // Subscribes to the analysed-accounts option before the import, so the later options
            // save is seen by this view model.
            viewModel.FollowAnalyzedAccounts();
            // A three-point outline becomes the user region's polygon.
            var outline = new { Points = new[] { new { Latitude = 51.0, Longitude = 3.0 }, new { Latitude = 51.0, Longitude = 5.0 }, new { Latitude = 52.5, Longitude = 4.0 } } };
            var file = Path.Combine(Path.GetTempPath(), "lanvano-mma-backup-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                AccountSids = new[] { "acc-1", "acc-2" },
                CardFilters = new { Tc = new object[] { new { Id = 8, Name = "Japan", ParentId = 7 }, new { Id = 7, Name = "Pacific" } }, TonnageRanking = new[] { new { Id = 3, Name = "Coal" } } },
                UserAreas = new[] { new { Name = "Rhine mouth", Polygon = outline } },
            }));
            var areas = new AreaManagerVM();

            await viewModel.ImportMmaData(file, true, true, false, true, areas);

            // The options' page, saved next, keeps them.
            var options = new OptionVM(new MailVM(), null);
            await options.Load();
            await options.SaveMmaAccountOption();
            Assert.Equal(new[] { "acc-1", "acc-2" }, viewModel.Manager.AccountSids);

            var tree = (await viewModel.GetAllTcFilters()).ToDictionary(f => f.Name);
            // The link is checked by filter names, not by the file's ids 7 and 8, so the assertion
            // holds whether the import keeps those ids or issues new ones.
            Assert.Equal(tree["Pacific"].Id, tree["Japan"].ParentId);
            Assert.Equal("Coal", (string)((JArray)(await Ok("loadTonnageRankingFilters", new { }))["filters"]).Single()["Name"]);
            Assert.Contains((await areas.GetInitialData()).SearchItems, i => i.Type == AreaType.UserRegion && i.Name == "Rhine mouth");
            // Only the path differs here. A file that does not exist must throw
            // FileNotFoundException rather than import nothing.
            await Assert.ThrowsAsync<FileNotFoundException>(() => viewModel.ImportMmaData(file + ".gone", true, true, true, true, areas));
        }
    }
}
