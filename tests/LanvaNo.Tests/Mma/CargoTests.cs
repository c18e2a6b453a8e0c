/*
 * Tests the cargo filters through the MMA page's request actions. Two cargo mails are analysed
 * first. A saved filter must then find only the matching card by filter and keyword, clear only
 * its own cards' new flag, and survive a rename and a move under a parent. Deleting the parent
 * must then remove the child filter as well.
 */
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// MmaCardController.CargoSearch (linked) names the DevExpress namespaces of the program's side.
namespace DevExpress.Data { }
namespace DevExpress.Mvvm { }
namespace DevExpress.Xpf.Core { }
namespace DevExpress.Xpf.Grid { }

namespace LanvaNo.Tests
{
    /// <summary>The cargo filters (MmaCardController.CargoSearch) through Run with the MMA page's requests, on the stand-in server.</summary>
    public class CargoTests : MmaPageTests
    {
        public CargoTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Each call gets a new GUID message id in "N" form, so the same text is analysed as a
        /// separate mail each time. Single throws unless the analysis yields exactly one cargo
        /// card.
        /// </summary>
        private async Task<int> Analyze(string body)
            => (await viewModel.Manager.AnalyzeAsync(new MmaMail { MessageId = Guid.NewGuid().ToString("N"), Subject = "Cargo", Body = body, Date = new DateTime(2026, 12, 14) })).Cargo.Single().Id;

        [Fact]
        public async Task CargoFilter_FindsAndClearsItsCards_AndIsRenamedMovedAndDeleted()
        {
            var coal = await Analyze("55,000 mt coal, loading Newcastle, discharging Busan, laycan 19-23 Dec");
            var ore = await Analyze("70,000 mt ore, loading Santos, laycan 19-23 Dec");
            // The created filter acts as the parent for the move below.
            var parent = (int)await Ok("createCargoFilter", 0);
            // The filter wants Newcastle as the loading port and at least 50,000 mt. The coal
            // mail, 55,000 mt loading Newcastle, meets both. The ore mail loads at Santos, so it
            // does not.
            var id = (int)await Ok("saveCargoFilter", new { Name = "Newcastle", Filter = new { LoadingPort = new[] { new { Type = "Port", Name = "newcastle" } }, QuantityMin = 50000 } });

            // The filter is first read back through loadCargoFilter, and that answer is passed as
            // the search's Filter. The keyword "busan" matches the coal mail's discharging port,
            // which leaves one item.
            var found = await Ok("searchCargoCards", new { Filter = await Ok("loadCargoFilter", id), Keyword = "busan", PageNumber = 1, FetchCount = 10 });
            Assert.Equal((1, coal), ((int)found["TotalCount"], (int)found["Items"].Single()["Id"]));
            await Ok("clearCargoNewCard", id);
            // clearCargoNewCard marks only the cards of that filter as read. Coal turns read, and
            // ore, which lies outside the filter, stays unread.
            Assert.Equal((true, false), ((bool)(await Ok("getCargoCardItem", coal))["Read"], (bool)(await Ok("getCargoCardItem", ore))["Read"]));

            await Ok("renameCargoFilter", new { FilterId = id, Name = "Coal" });
            await Ok("moveCargoFilter", new { FilterId = id, TargetFilterId = parent });
            var node = ((JArray)await Ok("loadCargoFilters")).Single(n => (int)n["Id"] == id);
            // After the move, the node carries the new name, and its FilterParentUid points at the
            // parent created earlier.
            Assert.Equal(("Coal", parent), ((string)node["Name"], (int)node["FilterParentUid"]));

            await Ok("deleteCargoFilter", parent);
            // Deleting the parent leaves no filters at all, so its child goes with it.
            Assert.Empty((JArray)await Ok("loadCargoFilters"));
        }
    }
}
