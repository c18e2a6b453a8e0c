using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Card.Cargo
{
    /// <summary>
    /// A saved search over cargo cards of mail analysis. A null condition does not restrict; a
    /// ballast range widens its ports by that many days of ballast voyage.
    /// </summary>
    public class CargoFilter
    {
        /// <summary>Null for a filter not yet stored.</summary>
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>Whether new matching cards raise an alarm.</summary>
        public bool UseAlarm { get; set; }

        public string CargoName { get; set; }

        public string SenderMail { get; set; }

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        /// <summary>The mail account whose mails are searched; null for all.</summary>
        public string MailAccountSid { get; set; }

        public int? LoadingBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> LoadingPortList { get; set; } = new ObservableCollection<AreaItem>();

        public int? DischargingBallastRangeDays { get; set; }

        public ObservableCollection<AreaItem> DischargingPortList { get; set; } = new ObservableCollection<AreaItem>();

        public DwtItem QuantityItem { get; set; }

        /// <summary>Only cards whose mail was sent within this many days.</summary>
        public int? SentWithin { get; set; }

        /// <summary>The time-charter filter saved together with this one, if any.</summary>
        public int? LinkedTcFilterId { get; set; }
    }
}
