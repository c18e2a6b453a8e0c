using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// One open position of a vessel in the tonnage history: when and where a card offered it open.
    /// </summary>
    public class TonnageHistoryVesselOpenData
    {
        public int Id { get; set; }

        public DateTime OpenDateStart { get; set; }

        public DateTime OpenDateEnd { get; set; }

        public ObservableCollection<AreaItem> OpenArea { get; set; } = new ObservableCollection<AreaItem>();
    }
}
