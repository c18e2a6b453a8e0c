/*
 * Tests the tonnage ranking through the MMA page's request actions. Tonnage cards are analysed
 * from mails and given a ballast speed, then ranked for a voyage filter that loads at Singapore.
 * The tests check rank order and relative score, the reasons a card is blocked, a filter without a
 * laycan, speeds set from the page, saved route options, and paging through the ranked list of a
 * saved filter.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Mma.Ranking;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Mma;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The tonnage ranking through MmaCardController.Run with the MMA page's requests, on the stand-in server.</summary>
    public class RankingTests : MmaPageTests
    {
        public RankingTests(ServerFixture server) : base(server)
        {
            // The locator instance is shared across tests, so the area manager is created only
            // when none exists yet.
            ViewModelLocator.Instance.AreaManagerVM ??= new AreaManagerVM();
        }

        /// <summary>A tonnage card read from a mail, given the ballast speed that a linked vessel brings (none: 0).</summary>
        private async Task<int> Vessel(string text, double ballastSpeed)
        {
            var mail = new MmaMail { MessageId = Guid.NewGuid().ToString("N"), AccountSid = "chartering", Subject = text, Body = text, Sender = "owner@ship.test", Date = new DateTime(2026, 12, 14) };
            var card = (await viewModel.Manager.AnalyzeAsync(mail)).Tonnage.Single();
            // The ballast speed is set on the analysed card before it is saved through the
            // service, so ranking sees it. A speed of 0 leaves the card with no usable speed.
            card.FullSpeed.Ballast = ballastSpeed;
            return (await viewModel.Manager.Service.SaveCardAsync("Tonnage", card)).Id;
        }

        [Fact]
        public async Task TonnageIsRankedForTheFilterVoyage_ByBallastDaysToTheLoadingPort_AndAVoyageWithoutLaycanIsBlocked()
        {
            // Hong Kong, Jebel Ali and Rotterdam vessels all have speed 12 and differ only in
            // their open port and date. The fourth vessel opens where the first does but has no
            // speed.
            var hongKong = await Vessel("MV OCEAN STAR 58,000 DWT open Hong Kong 2026-12-20", 12);
            var jebelAli = await Vessel("MV GOLDEN BAY 61,000 DWT open Jebel Ali 2026-12-18", 12);
            var rotterdam = await Vessel("MV NORTH WIND 63,000 DWT open Rotterdam 2026-12-18", 12);
            var noSpeed = await Vessel("MV RIVER JADE 57,000 DWT open Hong Kong 2026-12-20", 0);
            var filter = new JObject
            {
                ["Name"] = "Singapore coal", ["QuantityMin"] = 55000, ["LayDay"] = new DateTime(2026, 12, 24), ["CancelDay"] = new DateTime(2026, 12, 31),
                ["LoadingPort"] = new JArray(new JObject { ["Type"] = "Port", ["Id"] = 10, ["Name"] = "Singapore" }),
            };

            // The filter is sent as a JObject so that one key can be removed later and the same
            // filter sent again.
            var ranking = await Ok("runTonnageRankingFilter", new { Filter = filter });

            var ranked = ((JArray)ranking["Ranked"]).Select(r => ((int)r["Card"]["Id"], (int)r["Rank"], (int)r["RelativeScore"])).ToList();
            // The best card ranks first with a relative score of 100. The Jebel Ali vessel ranks
            // second, and its score is checked only within 40 to 48.
            Assert.Equal((hongKong, 1, 100), ranked[0]);
            Assert.Equal((jebelAli, 2), (ranked[1].Item1, ranked[1].Item2));
            Assert.InRange(ranked[1].Item3, 40, 48);
            // Every unavailable card must carry exactly one block reason, which Single enforces.
            var unavailable = ((JArray)ranking["Unavailable"]).ToDictionary(u => (int)u["Card"]["Id"], u => u["BlockReasons"].ToObject<RankingBlockReason[]>().Single());
            // The Rotterdam vessel opens on the same day as the Jebel Ali one, yet it is blocked
            // for the laycan, while the vessel without a speed is blocked for lack of speed and
            // consumption.
            Assert.Equal(RankingBlockReason.CannotMeetLaycan, unavailable[rotterdam]);
            Assert.Equal(RankingBlockReason.NoSpeedAndConsumption, unavailable[noSpeed]);

            // Removing LayDay changes the shared filter in place. The check then reports NoLaycan,
            // and a run ranks nothing.
            filter.Remove("LayDay");
            var check = await Ok("getTonnageRankingFilterCheckResult", new { Filter = filter });
            Assert.Equal(RankingBlockReason.NoLaycan, check["BlockReason"].ToObject<RankingBlockReason>());
            Assert.Empty((JArray)(await Ok("runTonnageRankingFilter", new { Filter = filter }))["Ranked"]);
        }

        [Fact]
        public async Task ATonnageCardThatThePageGivesItsSpeeds_IsRanked_AndTheRouteOptionsReadBackAsSaved()
        {
            // The card is saved with speed 0, which the previous test shows would block it. It can
            // rank here only because of the speeds set from the page below.
            var id = await Vessel("MV OCEAN STAR 58,000 DWT open Hong Kong 2026-12-20", 0);
            var card = (JObject)await Ok("getTonnageCard", new { CardId = id });
            var consumption = new { Normal = new object[0], Eca = new object[0] };
            card["SpeedConsumptions"] = JArray.FromObject(new[] { new { Name = "Full", Ballast = 12.5, Laden = 11.0, Main = consumption, Sub = consumption } });
            // The page's card is sent back with a single Full entry carrying ballast 12.5, laden
            // 11 and empty consumption lists.
            await Ok("saveTonnageCard", card);

            var ranking = await Ok("runTonnageRankingFilter", new { Filter = new
            {
                Name = "Singapore coal", LayDay = new DateTime(2026, 12, 24), CancelDay = new DateTime(2026, 12, 31),
                LoadingPort = new[] { new { Type = "Port", Id = 10, Name = "Singapore" } },
            } });
            // Exactly one card is ranked, and its card data carries the ballast speed that the
            // page saved.
            Assert.Equal((id, 12.5), ((int)ranking["Ranked"].Single()["Card"]["Id"], (double)ranking["Ranked"][0]["Card"]["SpeedConsumptions"][0]["Ballast"]));

            await Ok("saveRankingRouteOptions", new { RouteOptions = new { AvoidSuez = true } });
            // The route option saved by the page is read back unchanged.
            Assert.True((bool)(await Ok("getRankingRouteOptions"))["RouteOptions"]["AvoidSuez"]);
        }

        [Fact]
        public async Task ASavedRankingFilter_ListsItsRankedCards_APageAtATime()
        {
            var jebelAli = await Vessel("MV GOLDEN BAY 61,000 DWT open Jebel Ali 2026-12-18", 12);
            await Vessel("MV OCEAN STAR 58,000 DWT open Hong Kong 2026-12-20", 12);
            // Unlike the first test, this filter has no QuantityMin.
            var saved = await Ok("saveTonnageRankingFilter", new { Filter = new
            {
                Name = "Singapore coal", LayDay = new DateTime(2026, 12, 24), CancelDay = new DateTime(2026, 12, 31),
                LoadingPort = new[] { new { Type = "Port", Id = 10, Name = "Singapore" } },
            } });
            Assert.Equal("Singapore coal", (string)((JArray)(await Ok("loadTonnageRankingFilters", new { }))["filters"]).Single()["Name"]);

            // A page size of 1 and page 2 give the second-ranked card only.
            var page = await Ok("getRankingCardListUsingFilter", new { FilterType = "TonnageRanking", FilterId = (int)saved["Id"], PageNumber = 2, FetchCount = 1 });

            Assert.Equal(jebelAli, (int)page["table"].Single()["Id"]);
            // The Jebel Ali card shows rank 2 on that page, and two ranked cards at one per page
            // make a page count of 2.
            Assert.Equal((2, 2), ((int)page["rankingCardRecalculateResult"]["Ranked"].Single()["Rank"], (int)page["pageParam"]["PageCount"]));
        }
    }
}
