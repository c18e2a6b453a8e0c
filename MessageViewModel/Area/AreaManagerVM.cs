using Jaldevo.Geo.Types;
using LanvaNo.Core;
using LanvaNo.Types.Area;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Area
{
    /// <summary>
    /// The areas and ports that cards and filters name, and where they lie on the map. The sea
    /// regions, countries and ports come from AreaData.json, which ships beside the program; the
    /// regions that the user draws are kept in user-regions.json in the profile's folder.
    /// </summary>
    public class AreaManagerVM : ViewModelBase
    {
        private const string UserRegionsFileName = "user-regions.json";
        private readonly List<AreaRegion> regions;
        private readonly List<AreaCountry> countries;

        public AreaManagerVM()
        {
            var data = JsonConvert.DeserializeObject<AreaData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AreaData.json")));
            regions = data.Regions;
            countries = data.Countries;
            foreach (var port in data.Ports)
                Ports.Add(port);
        }

        /// <summary>The known ports.</summary>
        public ObservableCollection<Port> Ports { get; } = new ObservableCollection<Port>();

        /// <summary>
        /// Where the map marks the area: a port's own position. Null for an area whose position is
        /// not known here.
        /// </summary>
        public GeoPoint GetAreaCenterPosition(AreaItem area)
        {
            if (area.Type != AreaType.Port || area.Id.HasValue == false)
            {
                return null;
            }

            var port = Ports.FirstOrDefault(x => x.Id == area.Id.Value);
            return port == null ? null : new GeoPoint(port.Latitude, port.Longitude);
        }

        /// <summary>The regions, the countries, and every area (ports and the user's regions too) to search in.</summary>
        public Task<AreaInitialData> GetInitialData()
        {
            var data = new AreaInitialData();
            data.Regions.AddRange(regions.Select(r => Item(AreaType.Region, r.Id, r.Name)));
            data.Countries.AddRange(countries.Select(c => Item(AreaType.Country, c.Id, c.Name)));
            data.SearchItems.AddRange(data.Regions.Concat(data.Countries)
                .Concat(Ports.OrderBy(p => p.Priority).Select(p => Item(AreaType.Port, p.Id, p.Name)))
                .Concat(LoadUserRegions().Select(r => Item(AreaType.UserRegion, r.Id, r.Name))));
            return Task.FromResult(data);
        }

        /// <summary>
        /// The ports of an area: a country's ports, or the ports inside a region's outline (all of
        /// them for a worldwide region). A port has none.
        /// </summary>
        public Task<List<AreaItem>> GetSubPorts(AreaItem area)
        {
            IEnumerable<Port> ports = area.Type switch
            {
                AreaType.Country => Ports.Where(p => p.CountryId == area.Id),
                AreaType.Region or AreaType.UserRegion => Ports.Where(p => Contains(FindRegion(area), p)),
                _ => Enumerable.Empty<Port>(),
            };
            return Task.FromResult(ports.OrderBy(p => p.Priority).ThenBy(p => p.Name).Select(p => Item(AreaType.Port, p.Id, p.Name)).ToList());
        }

        /// <summary>How the map frames the area: a region by its outline, a country by its ports, a port close up.</summary>
        public Task<AreaMapInfo> GetDetailMapInfo(AreaItem area)
        {
            var info = new AreaMapInfo { MaxZoom = 5 };
            if (area.Type == AreaType.Port)
            {
                info.Center = GetAreaCenterPosition(area) ?? throw new KeyNotFoundException($"There is no port {area.Id}.");
                info.MaxZoom = 10;
            }
            else if (area.Type == AreaType.Country)
            {
                var ports = Ports.Where(p => p.CountryId == area.Id).ToList();
                if (ports.Count == 0)
                    throw new KeyNotFoundException($"There is no country {area.Id} with ports.");
                info.Center = new GeoPoint(ports.Average(p => p.Latitude), ports.Average(p => p.Longitude));
            }
            else
            {
                var region = FindRegion(area);
                info.IsWorldWide = region.IsWorldWide;
                info.Polygon = region.Polygon;
                info.Center = region.IsWorldWide ? new GeoPoint(0, 0)
                    : new GeoPoint(region.Polygon.Points.Average(p => p.Latitude), region.Polygon.Points.Average(p => p.Longitude));
                info.MaxZoom = region.IsWorldWide ? 1 : 5;
            }
            return Task.FromResult(info);
        }

        /// <summary>The user's region of that id.</summary>
        public AreaRegion GetUserRegion(int id)
            => LoadUserRegions().FirstOrDefault(r => r.Id == id) ?? throw new KeyNotFoundException($"There is no region {id}.");

        /// <summary>Saves a region that the user drew: a new one without an id, else the one of that id.</summary>
        public AreaRegion SaveUserRegion(int? id, string name, Polygon polygon)
        {
            if (string.IsNullOrWhiteSpace(name) || polygon == null || polygon.Points.Count < 3)
                throw new ArgumentException("A region needs a name and an outline of three points or more.");
            var userRegions = LoadUserRegions();
            var region = id.HasValue ? userRegions.FirstOrDefault(r => r.Id == id) ?? throw new KeyNotFoundException($"There is no region {id}.")
                : new AreaRegion { Id = userRegions.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1 };
            region.Name = name.Trim();
            region.Polygon = polygon;
            if (!id.HasValue)
                userRegions.Add(region);
            SaveUserRegions(userRegions);
            return region;
        }

        /// <summary>Replaces the user's regions by the given ones.</summary>
        public void SetUserRegions(List<AreaRegion> userRegions)
        {
            if (userRegions.Any(r => string.IsNullOrWhiteSpace(r.Name) || r.Polygon == null || r.Polygon.Points.Count < 3))
                throw new ArgumentException("A region needs a name and an outline of three points or more.");
            // A region without an id (0) gets the next free one.
            var lastId = userRegions.Select(r => r.Id).DefaultIfEmpty(0).Max();
            foreach (var region in userRegions.Where(r => r.Id == 0))
                region.Id = ++lastId;
            SaveUserRegions(userRegions);
        }

        private AreaRegion FindRegion(AreaItem area)
            => (area.Type == AreaType.Region ? regions.FirstOrDefault(r => r.Id == area.Id) : LoadUserRegions().FirstOrDefault(r => r.Id == area.Id))
                ?? throw new KeyNotFoundException($"There is no region {area.Id}.");

        /// <summary>True when the port lies inside the region's outline (ray casting over latitude and longitude).</summary>
        private static bool Contains(AreaRegion region, Port port)
        {
            if (region.IsWorldWide)
                return true;
            var points = region.Polygon.Points;
            var inside = false;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                var a = points[i];
                var b = points[j];
                if ((a.Latitude > port.Latitude) != (b.Latitude > port.Latitude)
                    && port.Longitude < (b.Longitude - a.Longitude) * (port.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                    inside = !inside;
            }
            return inside;
        }

        private static AreaItem Item(AreaType type, int id, string name) => new AreaItem { Type = type, Id = id, Name = name };

        private static string UserRegionsPath => Path.Combine(UserProfile.Active.Folder, UserRegionsFileName);

        private static List<AreaRegion> LoadUserRegions()
            => File.Exists(UserRegionsPath) ? JsonConvert.DeserializeObject<List<AreaRegion>>(File.ReadAllText(UserRegionsPath)) : new List<AreaRegion>();

        private static void SaveUserRegions(List<AreaRegion> userRegions)
        {
            Directory.CreateDirectory(UserProfile.Active.Folder);
            File.WriteAllText(UserRegionsPath, JsonConvert.SerializeObject(userRegions, Formatting.Indented));
        }

        private class AreaData
        {
            public List<AreaRegion> Regions { get; set; }
            public List<AreaCountry> Countries { get; set; }
            public List<Port> Ports { get; set; }
        }
    }
}
