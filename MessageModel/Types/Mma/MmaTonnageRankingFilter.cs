using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;

namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// A saved tonnage ranking: the vessels looked for and the cargo voyage (ports and laycan)
    /// they are ranked against. A null condition does not restrict.
    /// </summary>
    public class MmaTonnageRankingFilter
    {
        /// <summary>Null for a filter not yet stored.</summary>
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>Whether new matching cards raise an alarm.</summary>
        public bool UseAlarm { get; set; }

        public string VesselName { get; set; }

        public int? Built { get; set; }

        public string CargoName { get; set; }

        public DwtItem QuantityItem { get; set; }

        public int? LoadingBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> LoadingPortList { get; set; } = new ObservableCollection<AreaItem>();

        public int? DischargingBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> DischargingPortList { get; set; } = new ObservableCollection<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public string SenderMail { get; set; }

        /// <summary>The mail account whose mails are searched; null for all.</summary>
        public string MailAccountSid { get; set; }

        /// <summary>Only cards whose mail was sent within this many days.</summary>
        public int? SentWithin { get; set; }
    }
}
