using Jaldevo.Geo.Types;
using LanvaNo.Types.Area;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaNo.ViewModel.Area
{
    /// <summary>
    /// The areas and ports that cards and filters name, and where they lie on the map.
    /// </summary>
    public class AreaManagerVM : ViewModelBase
    {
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
    }
}
