/*
 * Tests the vessel and area pages by sending requests as the pages do and checking what the view
 * models then hold. Vessel requests go through Page, which aims the static
 * MessagesExtension.Vessels at this test's view model before the controller runs, so handler calls
 * and direct Vessel calls act on the same state. Area requests go through AreaApiHandler, which
 * reads the account and area view model placed in ViewModelLocator.Instance. Each test gets a new
 * profile from the constructor. Most tests sign in first, because the handlers refuse requests
 * from a user who isn't signed in.
 */
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.Types.Area;
using LanvaNo.Types.Vessel;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Vessel;
using LanvaNo.Web.Apps.Vessel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Vessel = Jaldevo.Types.Vessel;

namespace LanvaNo.Tests
{
    /// <summary>
    /// The vessel page's jobs, through its handler with the page's requests. The area page's commands
    /// are the program's hidden strings, so its sub-ports and map go through the view model its handler calls.
    /// </summary>
    public class VesselTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts with an empty view
        /// model.
        /// </summary>
        private readonly VesselManagerVM vm = new VesselManagerVM();

        public VesselTests(ServerFixture server)
        {
            this.server = server;
            server.NewProfile();
        }

        /// <summary>A request as the vessel page sends it, through the page's handler.</summary>
        private Task<ApiResult> Page(string action, object data)
        {
            // This is set on every request because the static outlives the test instance and may
            // still point at another test's view model.
            MessagesExtension.Vessels = vm;
            // Anonymous objects are serialized with JToken.FromObject, so their property names
            // become the JSON keys the handler reads; a null payload stays null rather than
            // becoming a JSON null token.
            return new VesselApiController().Run(new ApiParams(action, data == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(data)));
        }

        [Fact]
        public async Task Folders_AreAddedRenamedMovedAndDeletedWithWhatTheyHold()
        {
            await server.AuthManager.SignInAsync("broker", "secret");
            // AddFolder returns the new VesselFolder as Data; its Id is what later requests pass
            // as ParentId or TreeId.
            var fleet = (VesselFolder)(await Page("AddFolder", new { Name = "Fleet" })).Data;
            var tankers = (VesselFolder)(await Page("AddFolder", new { Name = "Tankers" })).Data;
            var vlcc = (VesselFolder)(await Page("AddFolder", new { Name = "VLCC", ParentId = tankers.Id })).Data;
            // The padded name is read back as "Bulkers" below, so renaming trims it.
            await Page("RenameFolder", new { TreeId = fleet.Id, Name = " Bulkers " });
            // After this move the tree is Bulkers > Tankers > VLCC with a single root, which is
            // the shape asserted after reloading.
            await Page("MoveFolder", new { TreeId = tankers.Id, ParentId = fleet.Id });
            // The vessel sits in the deepest folder, so the count check at the end shows that
            // deleting an ancestor removes it too.
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Front Page" }, FolderId = vlcc.Id });

            // A folder can't go under its own subfolder.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Page("MoveFolder", new { TreeId = fleet.Id, ParentId = vlcc.Id }));

            // The tree is kept in the profile's folder: a new view model reads it back.
            var roots = await Vessel.LoadFolders(new VesselManagerVM());
            var root = Assert.Single(roots);
            Assert.Equal("Bulkers", root.Data.Name);
            Assert.Equal("VLCC", Assert.Single(Assert.Single(root.Children).Children).Data.Name);

            // Deleting Tankers also removes VLCC beneath it and the vessel inside VLCC: the root
            // is left with no children, and a search with no filters finds nothing.
            await Page("DeleteFolder", new { TreeId = tankers.Id });
            Assert.Empty(Assert.Single(await Vessel.LoadFolders(vm)).Children);
            Assert.Equal(0, (await Search(new { })).TotalCount);
        }

        [Fact]
        public async Task VesselPage_RefusesAnUnknownActionAndAnyRequestBeforeSignIn()
        {
            // ThrowsAsync<Exception> passes only on that exact type, not on a subclass of it.
            MessageCore.User.Current = null;
            await Assert.ThrowsAsync<Exception>(() => Page("LoadFolders", null));

            await server.AuthManager.SignInAsync("broker", "secret");
            await Assert.ThrowsAsync<NotSupportedException>(() => Page("FormatDisk", null));
        }

        [Fact]
        public async Task AreaPage_RefusesACommandThatMatchesNoneAndAnyRequestBeforeSignIn()
        {
            var signIn = new SignInVM(server) { UserId = "broker", Password = "secret" };
            ViewModelLocator.Instance.Account = signIn;
            // The handler takes its state from ViewModelLocator.Instance, so the account and a new
            // area view model are placed there before any request.
            ViewModelLocator.Instance.AreaManagerVM = new AreaManagerVM();
            // The command travels under the key that the program's string table names.
            var request = new ApiParams("area", new Newtonsoft.Json.Linq.JObject { [StringResourceLoader.GetString(12853)] = "noSuchCommand" });

            // The same request is first refused as unauthorized and only after sign-in as
            // unsupported, so the sign-in check comes before command matching.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new AreaApiHandler().Run(request));

            await signIn.SignIn();
            await Assert.ThrowsAsync<NotSupportedException>(() => new AreaApiHandler().Run(request));
        }

        [Fact]
        public async Task AreaPage_ReplacesTheUsersRegionsByTheListItSends()
        {
            var signIn = new SignInVM(server) { UserId = "broker", Password = "secret" };
            ViewModelLocator.Instance.Account = signIn;
            var areas = ViewModelLocator.Instance.AreaManagerVM = new AreaManagerVM();
            await signIn.SignIn();
            var outline = new { Points = new[] { new { Latitude = 51.0, Longitude = 3.0 }, new { Latitude = 51.0, Longitude = 5.0 }, new { Latitude = 52.5, Longitude = 4.0 } } };
            // A dictionary is used because the command key comes from a method call and can't be
            // the name of an anonymous-type property.
            var request = new ApiParams("area", Newtonsoft.Json.Linq.JObject.FromObject(new Dictionary<string, object>
            {
                [StringResourceLoader.GetString(12853)] = StringResourceLoader.GetString(13231),
                ["Items"] = new[] { new { Name = "Rhine mouth", Polygon = outline }, new { Name = "Scheldt", Polygon = outline } },
            }));

            Assert.True((await new AreaApiHandler().Run(request)).Result);

            // The regions get ids 1 and 2 in the order they were sent.
            Assert.Equal(new[] { "Rhine mouth", "Scheldt" }, new[] { 1, 2 }.Select(id => areas.GetUserRegion(id).Name));
        }

        [Fact]
        public async Task Vessels_AreListedInTheOrderAskedForAndSearchedAPageAtATime()
        {
            await server.AuthManager.SignInAsync("broker", "secret");
            var folder = (VesselFolder)(await Page("AddFolder", new { Name = "Capes" })).Data;
            var sub = (VesselFolder)(await Page("AddFolder", new { Name = "Old", ParentId = folder.Id })).Data;
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Cape Arrow", Imo = "9300001", Dwt = 180000, Built = 2005 }, FolderId = folder.Id });
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "cape Breeze", Imo = "9300002", Dwt = 205000, Built = 2011 }, FolderId = sub.Id });
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Cape Coral", Imo = "9300003", Dwt = 176000, Built = 2011 }, FolderId = folder.Id });
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Panamax One", Imo = "9300004", Dwt = 75000 } });
            // A vessel whose name is only spaces is refused with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => Page("AddVessel", new { Vessel = new Vessel { VesselName = " " } }));

            // The page names the descending order by the program's string for it.
            var byDwt = await Search(new { FolderId = folder.Id, OrderBy = "dwt", OrderDirection = StringResourceLoader.GetString(24522) });
            Assert.Equal(new[] { "cape Breeze", "Cape Arrow", "Cape Coral" }, byDwt.Items.Select(v => v.VesselName));

            // Worked case: "CAPE" matches all three capes regardless of case, MinDwt 100000 keeps
            // all three, and BuiltYear 2011 leaves Breeze and Coral, so the total is 2. Sorted by
            // name ignoring case, Breeze comes first, and PageIndex 1 with PageSize 1 yields
            // Coral, so page indexes count from zero.
            var search = await Search(new { Name = "CAPE", OrderBy = "Name", PageIndex = 1, PageSize = 1, MinDwt = 100000, BuiltYear = 2011 });
            Assert.Equal(2, search.TotalCount);
            Assert.Equal("Cape Coral", Assert.Single(search.Items).VesselName);

            // "04" occurs only in 9300004, so a partial IMO is enough to match.
            Assert.Equal("Panamax One", Assert.Single((await Search(new { Imo = "04" })).Items).VesselName);
        }

        private async Task<ItemsResultObj> Search(object request) => (ItemsResultObj)(await Page("SearchVessels", request)).Data;

        [Fact]
        public async Task Wizard_EditsTheCardsVesselEvenWithoutOrWithAChangedImo()
        {
            await server.AuthManager.SignInAsync("broker", "secret");
            // The two vessels get ids 1 and 2 in this order, which the lookups below rely on.
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Ocean Star", Imo = "9400001" } });
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "No Number" } });

            Assert.Equal("No Number", (await Vessel.FindCardVessel(vm, 2, null)).VesselName);
            // Id 1 with a different IMO still finds Ocean Star, so a given id takes precedence
            // over the IMO.
            Assert.Equal("Ocean Star", (await Vessel.FindCardVessel(vm, 1, "9499999")).VesselName);
            // A card about no vessel of the list is found by its IMO number, or not at all.
            Assert.Equal("Ocean Star", (await Vessel.FindCardVessel(vm, null, "9400001")).VesselName);
            Assert.Null(await Vessel.FindCardVessel(vm, null, null));
        }

        [Fact]
        public async Task Import_LeavesOutTheBadRowAndActsOnDuplicatesAsAsked()
        {
            await server.AuthManager.SignInAsync("broker", "secret");
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Old Name", Imo = "9400001", Dwt = 1 } });
            var file = Path.Combine(UserProfile.Active.Folder, "import.csv");
            // File.WriteAllLines doesn't create folders, so the profile folder has to exist first.
            Directory.CreateDirectory(UserProfile.Active.Folder);
            // Ocean Star repeats the stored IMO 9400001, Sea Wind is new with a fractional Dwt,
            // Broken Row has a non-numeric Dwt, and the last line is blank.
            File.WriteAllLines(file, new[]
            {
                "VesselName,Imo,Dwt,Built,TypeId",
                "Ocean Star,9400001,82000,2014,",
                "Sea Wind,9400002,58000.5,2019,3",
                "Broken Row,9400003,lots,2010,",
                "",
            });

            var result = (ImportResultObj)(await Page("ImportVessels", new { FilePath = file, ImportType = "csv", ImportAction = "overwrite" })).Data;

            Assert.Equal(StringResourceLoader.GetString(23138), result.ErrorMessage);
            // One new vessel, one overwritten revision of Old Name, and one skipped bad row; the
            // blank line isn't counted as skipped.
            Assert.Equal((1, 1, 1), (result.ImportedDocumentsCount, result.RevisionsCount, result.SkippedDocuments));
            Assert.Equal(new[] { "Ocean Star", "Sea Wind" }, (await Search(new { })).Items.Select(v => v.VesselName));

            // "Csv" and "Skip" are accepted despite differing in case from the first call. With
            // Skip, both known IMOs and the bad row are skipped, giving (0, 0, 3).
            var again = (ImportResultObj)(await Page("ImportVessels", new { FilePath = file, ImportType = "Csv", ImportAction = "Skip" })).Data;
            Assert.Equal((0, 0, 3), (again.ImportedDocumentsCount, again.RevisionsCount, again.SkippedDocuments));
            await Assert.ThrowsAsync<NotSupportedException>(() => Page("ImportVessels", new { FilePath = file, ImportType = "xls", ImportAction = "Skip" }));
        }

        [Fact]
        public async Task Export_WritesWhatTheImportReadsBack()
        {
            await server.AuthManager.SignInAsync("broker", "secret");
            await Page("AddVessel", new { Vessel = new Vessel { VesselName = "Nord Ice", Imo = "9500001", Dwt = 63500.5, Built = 2016, TypeId = 2 } });
            // The export returns the path of the file it wrote as Data.
            var path = (string)(await Page("ExportVessel", new { ExportIds = new[] { 1 }, FolderPath = Path.Combine(UserProfile.Active.Folder, "export") })).Data;
            // RemoveVessels takes a bare array of ids as its payload.
            await Page("RemoveVessels", new[] { 1 });

            // No ImportType is given here, yet the exported file is still read back.
            await Page("ImportVessels", new { FilePath = path, ImportAction = "Skip" });

            // The re-imported vessel gets id 2, not the removed id 1, and every field survives the
            // round trip, including the fractional Dwt.
            var vessel = (Vessel)(await Page("GetVessel", new { VesselId = 2 })).Data;
            Assert.Equal(("Nord Ice", "9500001", 63500.5, 2016, (int?)2), (vessel.VesselName, vessel.Imo, vessel.Dwt, vessel.Built, vessel.TypeId));
        }

        [Fact]
        public async Task SharedVessels_ReachTheUserWhoOpenedTheLinkUntilReleased()
        {
            await new AuthManager().SignInAsync("owner", "secret");
            await Vessel.AddVessel(vm, new Vessel { VesselName = "Shared Spirit", Imo = "9600001" }, null);
            var link = await Vessel.CreateShareLink(vm, null);
            // The new share link is valid for more than six days from now.
            Assert.True(vm.ShareInfo.ExpiresAt > DateTime.UtcNow.AddDays(6));

            await new AuthManager().SignInAsync("charterer", "secret");
            // A new profile after signing in as charterer keeps the charterer's data apart from
            // the owner's.
            server.NewProfile();
            var other = new VesselManagerVM();
            // Fetching the link is what gives the charterer access; the response body itself is
            // ignored.
            await WebClient.GetInstance().GetAsync<object>(link);
            // Retrieval starts in the background and reports Loading at once, so the test has to
            // wait before searching.
            Assert.Equal((Types.LoadingStatus.Loading, false), Vessel.StartRetrievingData(other));
            await WaitUntilRetrieved(other);
            var shared = Assert.Single((await Vessel.SearchVessels(other, new VesselSearchData())).Items);
            Assert.Equal("Shared Spirit", shared.VesselName);

            await new AuthManager().SignInAsync("owner", "secret");
            var user = Assert.Single(await Vessel.GetSharedUsers(vm));
            Assert.Equal(("charterer", 1), (user.UserId, user.VesselId));
            // After release, the charterer's next retrieval finds no vessels.
            await Vessel.ReleaseSharedUser(vm, 1, "charterer");
            Assert.Empty(await Vessel.GetSharedUsers(vm));

            await new AuthManager().SignInAsync("charterer", "secret");
            Vessel.StartRetrievingData(other);
            await WaitUntilRetrieved(other);
            Assert.Equal(0, (await Vessel.SearchVessels(other, new VesselSearchData())).TotalCount);
        }

        private static async Task WaitUntilRetrieved(VesselManagerVM vm)
        {
            // Polls every 50 ms up to 100 times, about five seconds, and stops as soon as the
            // status leaves Loading. The assert then turns a failed or stuck load into a test
            // failure instead of a hang.
            for (var i = 0; i < 100 && vm.RetrievingStatus == Types.LoadingStatus.Loading; i++)
                await Task.Delay(50);
            Assert.Equal(Types.LoadingStatus.Loaded, vm.RetrievingStatus);
        }

        [Fact]
        public async Task SubPorts_AreARegionsPortsInsideItsOutlineAndACountrysOwn()
        {
            var areas = new AreaManagerVM();
            var initial = await areas.GetInitialData();
            var northSea = initial.Regions.Single(r => r.Name == "North Sea");

            var ports = await areas.GetSubPorts(northSea);

            Assert.Equal(new[] { "Antwerp", "Hamburg", "Rotterdam", "Felixstowe" }, ports.Select(p => p.Name));
            Assert.All(ports, p => Assert.Equal(AreaType.Port, p.Type));
            var us = initial.Countries.Single(c => c.Name == "United States");
            Assert.Equal(new[] { "Houston", "New Orleans" }, (await areas.GetSubPorts(us)).Select(p => p.Name));
            // A port has no sub-ports of its own.
            Assert.Empty(await areas.GetSubPorts(ports[0]));

            // A region that the user draws takes in the ports inside it, and the search finds it.
            var drawn = new Jaldevo.Geo.Types.Polygon();
            // This is the same triangle as in the area-page test: Antwerp and Rotterdam lie inside
            // it, while Hamburg and Felixstowe don't.
            drawn.Points.AddRange(new[] { new Jaldevo.Geo.Types.GeoPoint(51, 3), new Jaldevo.Geo.Types.GeoPoint(51, 5), new Jaldevo.Geo.Types.GeoPoint(52.5, 4) });
            // A null id creates a new region, whose Id then identifies it as a user-region
            // AreaItem.
            var region = areas.SaveUserRegion(null, "Rhine mouth", drawn);
            var user = new AreaItem { Type = AreaType.UserRegion, Id = region.Id };
            Assert.Equal(new[] { "Antwerp", "Rotterdam" }, (await areas.GetSubPorts(user)).Select(p => p.Name));
            Assert.Contains((await areas.GetInitialData()).SearchItems, i => i.Type == AreaType.UserRegion && i.Name == "Rhine mouth");
        }

        [Fact]
        public async Task DetailMapInfo_FramesARegionByItsOutlineAndAPortCloseUp()
        {
            var areas = new AreaManagerVM();
            var gulf = await areas.GetDetailMapInfo(new AreaItem { Type = AreaType.Region, Id = 4 });
            Assert.Equal((27.0, 52.25, 5.0, false), (gulf.Center.Latitude, gulf.Center.Longitude, gulf.MaxZoom, gulf.IsWorldWide));
            Assert.Equal(4, gulf.Polygon.Points.Count);

            var port = await areas.GetDetailMapInfo(new AreaItem { Type = AreaType.Port, Id = 10 });
            // A port is framed at MaxZoom 10, closer than the region's 5.
            Assert.Equal((1.26, 103.84, 10.0), (port.Center.Latitude, port.Center.Longitude, port.MaxZoom));
            Assert.True((await areas.GetDetailMapInfo(new AreaItem { Type = AreaType.Region, Id = 1 })).IsWorldWide);
            // An unknown region id fails with KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => areas.GetDetailMapInfo(new AreaItem { Type = AreaType.Region, Id = 99 }));
        }
    }
}
