using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Card.Tc
{
    /// <summary>
    /// A saved search over time-charter cards of mail analysis. A null condition does not
    /// restrict; a ballast range widens its areas by that many days of ballast voyage.
    /// </summary>
    public class TcFilter
    {
        /// <summary>Null for a filter not yet stored.</summary>
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>The filter's parent in the filter tree; null at the root.</summary>
        public int? ParentId { get; set; }

        /// <summary>Whether new matching cards raise an alarm.</summary>
        public bool UseAlarm { get; set; }

        public string Account { get; set; }

        public string SenderMail { get; set; }

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        /// <summary>The mail account whose mails are searched; null for all.</summary>
        public string MailAccountSid { get; set; }

        public int? DeliveryBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> DeliveryAreaList { get; set; } = new ObservableCollection<AreaItem>();

        public int? RedeliveryBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> RedeliveryAreaList { get; set; } = new ObservableCollection<AreaItem>();

        public DwtItem QuantityItem { get; set; }

        /// <summary>The charter duration's bounds in days.</summary>
        public int? DurationMin { get; set; }

        public int? DurationMax { get; set; }

        /// <summary>Only cards whose mail was sent within this many days.</summary>
        public int? SentWithin { get; set; }

        /// <summary>The filter as the card database keeps it (JSON).</summary>
        public static string Serialize(TcFilter filter) => Newtonsoft.Json.JsonConvert.SerializeObject(filter);
    }
}
