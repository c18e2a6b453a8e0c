using System.Collections.ObjectModel;

namespace Jaldevo.Types
{
    /// <summary>
    /// The consumption of one engine group in one kind of waters, one item per bunker.
    /// </summary>
    public class VesselDataConsumption
    {
        public ObservableCollection<VesselDataConsumptionItem> Items { get; set; } = new ObservableCollection<VesselDataConsumptionItem>();
    }
}
