/*
 * Drives the card page's JSON requests through ApiRequestDispatcher.DispatchAsync and
 * CardApiHandlers.Run, the way the page sends them. Each test gets its own temporary store file,
 * which Dispose deletes afterwards. Send wraps an action and its data into a request and parses
 * the answer; Ok asserts that the answer succeeded and returns its data. NewHandler builds a
 * second, separate manager and store on the same file to stand for another program start. Checks
 * made through that second handler therefore prove what was written to the file, not what one
 * manager holds in memory.
 */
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
        /// <summary>
        /// The Guid gives each test instance a fresh file, and xUnit makes a new instance per test.
        /// Card and label ids therefore always start at 1, which the tests' fixed ids such as
        /// cardId = 1 depend on.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "lanvano-cards-" + Guid.NewGuid().ToString("N") + ".ndb");
        private readonly CardManager manager;
        private readonly CardApiHandlers handler;

        public CardTests()
        {
            // The manager is kept in a field only so the send test can subscribe to its
            // SendRequested event.
            manager = new CardManager(new CardStore(file));
            handler = new CardApiHandlers(new CardPageVM(new CardManagerVM(manager), new UIDispatcher()));
        }

        public void Dispose()
        {
            // Runs after each test; File.Delete does not throw when the file is already gone.
            File.Delete(file);
        }

        /// <summary>
        /// Shares nothing with the field handler but the file path, so whatever it answers was read
        /// back from the store.
        /// </summary>
        private CardApiHandlers NewHandler() => new CardApiHandlers(new CardPageVM(
            new CardManagerVM(new CardManager(new CardStore(file))), new UIDispatcher()));

        private async Task<JObject> Send(string action, object data, CardApiHandlers to = null)
        {
            // Null data goes out as a JSON null, as for get, refresh and getCardStatus. Anonymous
            // objects are serialized with their property names as written, such as cardId and
            // labelId.
            var request = new JObject { ["id"] = "1", ["action"] = action, ["data"] = data == null ? null : JToken.FromObject(data) };
            // Without a target, the request goes to the handler built in the constructor.
            return JObject.Parse(await ApiRequestDispatcher.DispatchAsync(request.ToString(), (to ?? handler).Run));
        }

        private static JToken Ok(JObject answer)
        {
            // The handler's message becomes the failure text, so a refused request shows its
            // reason in the test output.
            Assert.True((bool)answer["result"], (string)answer["message"]);
            return answer["data"];
        }

        /// <summary>
        /// A null id asks for a new card, and a number asks to replace that card. The fixed IMO
        /// number, DWT and open area are what later asserts read back.
        /// </summary>
        private Task<JObject> SaveTonnage(int? id, string vesselName, int? vesselId = null) => Send("saveTonnage", new
        {
            card = new { id, vesselName, vesselId, imoNumber = "9412345", dwt = 58000, openArea = new[] { new { type = "Port", id = 7, name = "Busan" } }, openDateStart = "2026-12-20T00:00:00" },
        });

        private Task<JObject> SaveCargo(string cargoName) => Send("saveCargo", new
        {
            card = new { cargoName, quantityMin = 50000, quantityMax = 55000, loadingPort = new object[0], dischargingPort = new object[0], layDay = "2026-12-24T00:00:00" },
        });

        [Fact]
        public async Task SavedCards_AreListedAndKeptInTheStore()
        {
            // The tonnage card gets id 1 and the two cargo cards get 1 and 2, so ids are counted
            // per card type, as the getCard and Id asserts below show.
            Ok(await SaveTonnage(null, "Ocean Star"));
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            // Another program start reads the same store.
            var again = NewHandler();
            var tonnage = Ok(await Send("list", new { type = "Tonnage" }, again));
            var cargo = Ok(await Send("list", new { type = "Cargo" }, again));

            // Answers come back with PascalCase names, such as VesselName and OpenArea, though the
            // requests send camelCase.
            Assert.Equal("Ocean Star", (string)tonnage.Single()["VesselName"]);
            Assert.Equal("Busan", (string)tonnage.Single()["OpenArea"][0]["Name"]);
            Assert.Equal("9412345", (string)Ok(await Send("getCard", new { type = "Tonnage", cardId = 1 }, again))["ImoNumber"]);
            Assert.Equal(new[] { "Coal", "Grain" }, cargo.Select(x => (string)x["CargoName"]));
            Assert.Equal(new[] { 1, 2 }, cargo.Select(x => (int)x["Id"]));
        }

        [Fact]
        public async Task SavingAnExistingCard_ChangesItInPlace()
        {
            Ok(await SaveTonnage(null, "Ocean Star"));
            // Saving under id 1 replaces the first card, so the list still holds one tonnage card.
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

            // Ordered by name descending, the three cards run Ore, Grain, Coal. Two to a page
            // gives 3 / 2 rounded up = 2 pages, and page 2 holds only Coal.
            var page = Ok(await Send("searchCargoCard", new { pageNumber = 2, fetchCount = 2, orderField = "cargoName", orderDirection = "desc" }));

            Assert.Equal((3, 2, 2), ((int)page["TotalCount"], (int)page["PageCount"], (int)page["PageNumber"]));
            Assert.Equal("Coal", (string)page["Items"].Single()["CargoName"]);
            // An order field the handler does not know makes the whole request fail rather than
            // fall back to a default order.
            Assert.False((bool)(await Send("searchCargoCard", new { orderField = "noSuchField" }))["result"]);

            // A starred search finds the cards that the page starred, and no longer those it unstarred.
            Ok(await Send("editCardItem", new { type = "Cargo", cardId = 1, starred = true }));
            // Card 3 is Ore: it is starred and then unstarred, so only card 1 (Coal) is left
            // starred.
            Ok(await Send("editCardItem", new { type = "Cargo", cardId = 3, starred = true }));
            Ok(await Send("editCardItem", new { type = "Cargo", cardId = 3, starred = false }));
            var starred = Ok(await Send("searchCargoCard", new { starred = true }));
            Assert.Equal("Coal", (string)starred["Items"].Single()["CargoName"]);
            Assert.True((bool)starred["Items"].Single()["Starred"]);
            // Starring a card that does not exist is refused.
            Assert.False((bool)(await Send("editCardItem", new { type = "Cargo", cardId = 9, starred = true }))["result"]);
        }

        [Fact]
        public async Task SearchTonnage_FindsAVesselsCardsAPageAtATime()
        {
            // Cards 1 and 3 belong to vessel 4 and card 2 to vessel 5.
            Ok(await SaveTonnage(null, "Ocean Star", 4));
            Ok(await SaveTonnage(null, "Sea Breeze", 5));
            Ok(await SaveTonnage(null, "Ocean Star", 4));

            // Two cards match vessel 4. With one per page that makes two pages, and page 2 holds
            // the later card, id 3.
            var page = Ok(await Send("searchTonnageCard", new { relatedVesselIds = new[] { 4 }, fetchCount = 1, pageNumber = 2 }));

            Assert.Equal((2, 2, 2), ((int)page["TotalCount"], (int)page["PageCount"], (int)page["PageNumber"]));
            var card = page["Items"].Single();
            Assert.Equal((3, "Ocean Star", "Busan"), ((int)card["Id"], (string)card["VesselName"], (string)card["OpenArea"][0]["Name"]));
            // Without relatedVesselIds, the search counts all three cards.
            Assert.Equal(3, (int)Ok(await Send("searchTonnageCard", new { }))["TotalCount"]);
        }

        [Fact]
        public async Task Labels_AreMadeRenamedMovedListedAsATreeAndDeletedWithTheirOwn()
        {
            // Each editLabels call without labelId makes a label and answers with its new id.
            var capes = (int)Ok(await Send("editLabels", new { type = "Tonnage", name = "Capes" }));
            var panamax = (int)Ok(await Send("editLabels", new { type = "Tonnage", name = "Panamax" }));
            var owners = (int)Ok(await Send("editLabels", new { type = "Tonnage", name = "Owners", parentId = capes }));
            // The spaces are expected to be dropped, since the tree below shows "Capesize".
            Ok(await Send("editLabels", new { type = "Tonnage", labelId = capes, name = " Capesize " }));
            // Cargo labels form their own tree; the last assert finds only this label under Cargo.
            Ok(await Send("editLabels", new { type = "Cargo", name = "Coal" }));
            // The page's Rename sends no parent: the label keeps its place.
            Ok(await Send("editLabels", new { type = "Tonnage", labelId = owners, name = "Owners'" }));

            // A label can't go under its own, nor under a label that is not there.
            Assert.False((bool)(await Send("editLabels", new { type = "Tonnage", labelId = capes, name = "Capesize", parentId = owners }))["result"]);
            // A parent id that is not there is refused.
            Assert.False((bool)(await Send("editLabels", new { type = "Tonnage", name = "Handy", parentId = 99 }))["result"]);

            // Another program start reads the same labels.
            var tree = Ok(await Send("loadLabelList", new { type = "Tonnage" }, NewHandler()));
            // Only top-level labels are in the list; Owners appears as Capesize's child.
            Assert.Equal(new[] { "Capesize", "Panamax" }, tree.Select(x => (string)x["Name"]));
            Assert.Equal((owners, "Owners'"), ((int)tree[0]["Children"].Single()["Id"], (string)tree[0]["Children"].Single()["Name"]));

            // Deleting Capes also deletes Owners under it, which is why deleting Owners afterwards
            // fails.
            Ok(await Send("deleteLabel", new { type = "Tonnage", labelId = capes }));

            tree = Ok(await Send("loadLabelList", new { type = "Tonnage" }));
            Assert.Equal(panamax, (int)tree.Single()["Id"]);
            Assert.Empty(tree.Single()["Children"]);
            Assert.False((bool)(await Send("deleteLabel", new { type = "Tonnage", labelId = owners }))["result"]);
            Assert.Equal("Coal", (string)Ok(await Send("loadLabelList", new { type = "Cargo" })).Single()["Name"]);
        }

        [Fact]
        public async Task Labels_HoldTheCardsSavedOrPutUnderThem()
        {
            var capes = (int)Ok(await Send("editLabels", new { type = "Cargo", name = "Capes" }));
            var owners = (int)Ok(await Send("editLabels", new { type = "Cargo", name = "Owners", parentId = capes }));
            var panamax = (int)Ok(await Send("editLabels", new { type = "Cargo", name = "Panamax" }));
            // Coal goes under Owners, a child of Capes, when it is saved.
            Ok(await Send("saveCargo", new { card = new { cargoName = "Coal", loadingPort = new object[0], dischargingPort = new object[0] }, labelId = owners }));
            Ok(await SaveCargo("Grain"));
            Ok(await Send("saveCargo", new { card = new { cargoName = "Ore", loadingPort = new object[0], dischargingPort = new object[0] }, labelId = panamax }));
            // A null labelId searches without a label filter.
            async Task<string[]> Under(int? labelId) => Ok(await Send("searchCargoCard", new { labelId }))["Items"].Select(x => (string)x["CargoName"]).ToArray();

            // A label shows its cards and those of the labels under it; no label shows all.
            Assert.Equal(new[] { "Coal" }, await Under(capes));
            Assert.Equal(3, (await Under(null)).Length);

            // Grain (card 2) moves under Capes, and Coal (card 1) is taken out of every label by
            // the null label.
            Ok(await Send("labelCards", new { type = "Cargo", cardIds = new[] { 2 }, labelId = capes }));
            Ok(await Send("labelCards", new { type = "Cargo", cardIds = new[] { 1 }, labelId = (int?)null }));
            // Capes now shows only Grain, because Coal lost its label.
            Assert.Equal(new[] { "Grain" }, await Under(capes));
            // A label that is not there is refused both when labelling cards and when saving a
            // card.
            Assert.False((bool)(await Send("labelCards", new { type = "Cargo", cardIds = new[] { 1 }, labelId = 99 }))["result"]);
            Assert.False((bool)(await Send("saveCargo", new { card = new { cargoName = "Salt", loadingPort = new object[0], dischargingPort = new object[0] }, labelId = 99 }))["result"]);

            // A deleted label's cards are under none, and a new label that takes its id holds none of them.
            Ok(await Send("deleteLabel", new { type = "Cargo", labelId = panamax }));
            // The new label gets the deleted Panamax's id, yet Ore, which was under Panamax, does
            // not show under it.
            Assert.Equal(panamax, (int)Ok(await Send("editLabels", new { type = "Cargo", name = "Handy" })));
            Assert.Empty(await Under(panamax));
        }

        [Fact]
        public async Task CopyCard_MakesANewCardWithTheSameValues()
        {
            Ok(await SaveCargo("Coal"));

            // The copy gets the next free id, 2, and is stored beside the original.
            var copy = Ok(await Send("copyCargo", new { cardId = 1 }));

            Assert.Equal(2, (int)copy["Id"]);
            Assert.Equal("Coal", (string)copy["CargoName"]);
            Assert.Equal(2, Ok(await Send("list", new { type = "Cargo" })).Count());
        }

        [Fact]
        public async Task GetTonnage_BuildsTheRequestsCardForDisplayAndStoresNothing()
        {
            // getTonnage and getCargo only turn the request's card into the answer; both lists
            // stay empty in memory and in the file.
            var card = Ok(await Send("getTonnage", new { card = new { vesselName = "Ocean Star", imoNumber = "9412345", dwt = 58000 } }));

            Assert.Equal(("Ocean Star", "9412345", 58000), ((string)card["VesselName"], (string)card["ImoNumber"], (int)card["Dwt"]));
            Assert.Equal("Coal", (string)Ok(await Send("getCargo", new { card = new { cargoName = "Coal" } }))["CargoName"]);
            Assert.Empty(Ok(await Send("list", new { type = "Tonnage" })));
            Assert.Empty(Ok(await Send("list", new { type = "Cargo" }, NewHandler())));
        }

        [Fact]
        public async Task DeleteCards_RemovesOnlyTheNamedCards()
        {
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            // The answer is the number of cards deleted.
            Assert.Equal(1, (int)Ok(await Send("delete", new { type = "Cargo", cardIds = new[] { 1 } })));

            var cargo = Ok(await Send("list", new { type = "Cargo" }, NewHandler()));
            Assert.Equal("Grain", (string)cargo.Single()["CargoName"]);
        }

        [Fact]
        public async Task Refresh_ReadsCardsThatAnotherProgramSaved()
        {
            // Saves through this handler reach the file but not the default handler's loaded cards
            // until that handler refreshes.
            var other = NewHandler();
            Assert.Empty(Ok(await Send("get", null))["Cargo"]);
            Ok(await Send("saveCargo", new { card = new { cargoName = "Coal" } }, other));

            // After refresh, the default handler has read the file again and lists the card saved
            // by the other one.
            Ok(await Send("refresh", null));

            Assert.Equal("Coal", (string)Ok(await Send("get", null))["Cargo"].Single()["CargoName"]);
        }

        [Fact]
        public async Task Status_TellsWhereTheLoadingStands()
        {
            Ok(await SaveCargo("Coal"));

            // Once a card has been saved, the status code reads "Loaded".
            Assert.Equal("Loaded", (string)Ok(await Send("getCardStatus", null))["Code"]);
        }

        [Fact]
        public async Task SendCards_HandsTheNamedCardsToTheMailCompose()
        {
            List<ICardItem> handed = null;
            // Only the manager behind the default handler raises this event, and Send uses that
            // handler.
            manager.SendRequested += (s, items) => handed = items;
            Ok(await SaveCargo("Coal"));
            Ok(await SaveCargo("Grain"));

            Ok(await Send("send", new { type = "Cargo", cardIds = new[] { 2 } }));

            // Only the named card, id 2 (Grain), is handed on.
            Assert.Equal("Grain", ((CargoItem)handed.Single()).CargoName);
        }

        [Fact]
        public async Task UnknownAction_IsRefused()
        {
            // An action the handlers don't know gives an answer whose result is false.
            var answer = await Send("format", new { });

            Assert.False((bool)answer["result"]);
        }
    }
}
