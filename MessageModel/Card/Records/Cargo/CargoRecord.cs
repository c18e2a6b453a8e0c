using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;

namespace LanvaNo.Card.Records.Cargo
{
    /// <summary>
    /// A stored cargo card of the user's card list, with the mail it came from.
    /// </summary>
    public class CargoRecord
    {
        public int Id { get; set; }

        public string CargoName { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public List<AreaItem> LoadingPort { get; set; } = new List<AreaItem>();

        public List<AreaItem> DischargingPort { get; set; } = new List<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Starred { get; set; }

        public string MailAccountSid { get; set; }

        public string MailMessageId { get; set; }

        public int? ProjectMailId { get; set; }

        /// <summary>A new card item with the record's values; the port lists are copied.</summary>
        public CargoItem ToCardItem()
        {
            return new CargoItem
            {
                Id = Id,
                CargoName = CargoName,
                QuantityMin = QuantityMin,
                QuantityMax = QuantityMax,
                LoadingPort = new ObservableCollection<AreaItem>(LoadingPort),
                DischargingPort = new ObservableCollection<AreaItem>(DischargingPort),
                LayDay = LayDay,
                CancelDay = CancelDay,
                Details = Details,
                Sent = Sent,
                Starred = Starred,
            };
        }

        public CardMailInfo GetCardMailInfo()
        {
            return new CardMailInfo { AccountSid = MailAccountSid, MessageId = MailMessageId, ProjectMailId = ProjectMailId };
        }
    }
}
