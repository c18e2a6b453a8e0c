using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;

namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// A saved search over tonnage cards of mail analysis. A null condition does not restrict; the
    /// ballast range widens the open areas by that many days of ballast voyage.
    /// </summary>
    public class MmaTonnageFilter
    {
        /// <summary>Null for a filter not yet stored.</summary>
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>The filter's parent in the filter tree; null at the root.</summary>
        public int? ParentId { get; set; }

        /// <summary>Whether new matching cards raise an alarm.</summary>
        public bool UseAlarm { get; set; }

        public string VesselName { get; set; }

        public string SenderMail { get; set; }

        public DateTime? OpenDateStart { get; set; }

        public DateTime? OpenDateEnd { get; set; }

        /// <summary>The mail account whose mails are searched; null for all.</summary>
        public string MailAccountSid { get; set; }

        public int? BallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> OpenAreaList { get; set; } = new ObservableCollection<AreaItem>();

        public DwtItem DwtItem { get; set; }

        public int? Built { get; set; }

        /// <summary>Only cards whose mail was sent within this many days.</summary>
        public int? SentWithin { get; set; }

        /// <summary>The filter as the card database keeps it (JSON).</summary>
        public static string Serialize(MmaTonnageFilter filter) => Newtonsoft.Json.JsonConvert.SerializeObject(filter);
    }
}
