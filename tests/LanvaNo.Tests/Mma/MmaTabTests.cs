using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mma;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The MMA tab's card commands (MmaManagerControl.2) on the analysis, on the stand-in server.</summary>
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
            var manager = new CardManager(new CardStore(Path.Combine(Path.GetTempPath(), "lanvano-mmatab-" + Guid.NewGuid().ToString("N"))));
            int? created = null;
            manager.CardCreated += (s, e) => created = e.CardId;

            await viewModel.SaveToCardManager("Tonnage", tonnage.Id, manager);

            var saved = (TonnageRecord)manager.GetRecords(CardType.Tonnage).Single();
            Assert.Equal((created, "OCEAN STAR", 58000), ((int?)saved.Id, saved.VesselName, saved.Dwt));
            Assert.Equal(("chartering", "<open-1@ship.test>"), (saved.MailAccountSid, saved.MailMessageId));
            Assert.Empty(manager.GetRecords(CardType.Cargo));
        }
    }
}
