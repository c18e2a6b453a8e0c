using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The card page's requests, through CardApiHandlers.Run as the page sends them.</summary>
    public class CardTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvano-cards-" + Guid.NewGuid().ToString("N"));
        private readonly CardManager manager;
        private readonly CardApiHandlers handler;

        public CardTests()
        {
            manager = new CardManager(new CardStore(folder));
            handler = new CardApiHandlers(new CardPageVM(new CardManagerVM(manager), new UIDispatcher()));
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private CardApiHandlers NewHandler() => new CardApiHandlers(new CardPageVM(
            new CardManagerVM(new CardManager(new CardStore(folder))), new UIDispatcher()));

        private async Task<JObject> Send(string action, object data, CardApiHandlers to = null)
        {
            var request = new JObject { ["id"] = "1", ["action"] = action, ["data"] = data == null ? null : JToken.FromObject(data) };
            return JObject.Parse(await ApiRequestDispatcher.DispatchAsync(request.ToString(), (to ?? handler).Run));
        }

        private static JToken Ok(JObject answer)
        {
            Assert.True((bool)answer["result"], (string)answer["message"]);
            return answer["data"];
        }

        private Task<JObject> SaveTonnage(int? id, string vesselName) => Send("saveTonnage", new
        {
            card = new { id, vesselName, dwt = 58000, openArea = new[] { new { type = "Port", id = 7, name = "Busan" } }, openDateStart = "2026-12-20T00:00:00" },
        });

        private Task<JObject> SaveCargo(string cargoName) => Send("saveCargo", new
        {
            card = new { cargoName, quantityMin = 50000, quantityMax = 55000, loadingPort = new object[0], dischargingPort = new object[0], layDay = "2026-12-24T00:00:00" },
        });

        [Fact]
        public async Task SavedCards_AreListedAndKeptInTheStore()
        {
            Ok(await SaveTonnage(null, "Ocean Star"));
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            // Another program start reads the same store.
            var again = NewHandler();
            var tonnage = Ok(await Send("list", new { type = "Tonnage" }, again));
            var cargo = Ok(await Send("list", new { type = "Cargo" }, again));

            Assert.Equal("Ocean Star", (string)tonnage.Single()["VesselName"]);
            Assert.Equal("Busan", (string)tonnage.Single()["OpenArea"][0]["Name"]);
            Assert.Equal(new[] { "Coal", "Grain" }, cargo.Select(x => (string)x["CargoName"]));
            Assert.Equal(new[] { 1, 2 }, cargo.Select(x => (int)x["Id"]));
        }

        [Fact]
        public async Task SavingAnExistingCard_ChangesItInPlace()
        {
            Ok(await SaveTonnage(null, "Ocean Star"));
            Ok(await SaveTonnage(1, "Ocean Star II"));

            var tonnage = Ok(await Send("list", new { type = "Tonnage" }));
            Assert.Equal("Ocean Star II", (string)tonnage.Single()["VesselName"]);

            // A card that is not there is not made by a save under its id.
            Assert.False((bool)(await SaveTonnage(9, "Nowhere"))["result"]);
        }

        [Fact]
        public async Task SearchCargo_PagesAndOrders()
        {
            foreach (var name in new[] { "Coal", "Grain", "Ore" })
                Ok(await SaveCargo(name));

            var page = Ok(await Send("searchCargoCard", new { pageNumber = 2, fetchCount = 2, orderField = "cargoName", orderDirection = "desc" }));

            Assert.Equal(3, (int)page["TotalCount"]);
            Assert.Equal(2, (int)page["TotalPage"]);
            Assert.Equal("Coal", (string)page["DataArray"].Single()["CargoName"]);
            Assert.False((bool)(await Send("searchCargoCard", new { orderField = "noSuchField" }))["result"]);
        }

        [Fact]
        public async Task CopyCard_MakesANewCardWithTheSameValues()
        {
            Ok(await SaveCargo("Coal"));

            var copy = Ok(await Send("copyCargo", new { cardId = 1 }));

            Assert.Equal(2, (int)copy["Id"]);
            Assert.Equal("Coal", (string)copy["CargoName"]);
            Assert.Equal(2, Ok(await Send("list", new { type = "Cargo" })).Count());
        }

        [Fact]
        public async Task GetCard_FetchesTheStoredCardWithoutMakingOne()
        {
            Ok(await SaveTonnage(null, "Ocean Star"));

            var card = Ok(await Send("getTonnage", new { cardId = 1 }));
            Assert.Equal("Ocean Star", (string)card["VesselName"]);
            Assert.False((bool)(await Send("getTonnage", new { cardId = 5 }))["result"]);

            Assert.Single(Ok(await Send("list", new { type = "Tonnage" })));
        }

        [Fact]
        public async Task DeleteCards_RemovesOnlyTheNamedCards()
        {
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            Assert.Equal(1, (int)Ok(await Send("delete", new { type = "Cargo", cardIds = new[] { 1 } })));

            var cargo = Ok(await Send("list", new { type = "Cargo" }, NewHandler()));
            Assert.Equal("Grain", (string)cargo.Single()["CargoName"]);
        }

        [Fact]
        public async Task Refresh_ReadsCardsThatAnotherProgramSaved()
        {
            var other = NewHandler();
            Assert.Empty(Ok(await Send("get", null))["Cargo"]);
            Ok(await Send("saveCargo", new { card = new { cargoName = "Coal" } }, other));

            Ok(await Send("refresh", null));

            Assert.Equal("Coal", (string)Ok(await Send("get", null))["Cargo"].Single()["CargoName"]);
        }

        [Fact]
        public async Task Status_TellsWhereTheLoadingStands()
        {
            Ok(await SaveCargo("Coal"));

            Assert.Equal("Loaded", (string)Ok(await Send("getCardStatus", null))["Code"]);
        }

        [Fact]
        public async Task SendCards_HandsTheNamedCardsToTheMailCompose()
        {
            List<ICardItem> handed = null;
            manager.SendRequested += (s, items) => handed = items;
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            Ok(await Send("send", new { type = "Cargo", cardIds = new[] { 2 } }));

            Assert.Equal("Grain", ((CargoItem)handed.Single()).CargoName);
        }

        [Fact]
        public async Task UnknownAction_IsRefused()
        {
            var answer = await Send("format", new { });

            Assert.False((bool)answer["result"]);
        }
    }
}
