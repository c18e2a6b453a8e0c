using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Card.Records.Tonnage
{
    /// <summary>
    /// A stored tonnage card of the user's card list, with the mail it came from.
    /// </summary>
    public class TonnageRecord
    {
        public int Id { get; set; }

        public string VesselName { get; set; }

        public int Dwt { get; set; }

        public int? Built { get; set; }

        public List<AreaItem> OpenArea { get; set; } = new List<AreaItem>();

        public DateTime? OpenDateStart { get; set; }

        public DateTime? OpenDateEnd { get; set; }

        public string Details { get; set; }

        public int? VesselId { get; set; }

        public DateTime? Sent { get; set; }

        public bool Starred { get; set; }

        public string MailAccountSid { get; set; }

        public string MailMessageId { get; set; }

        public int? ProjectMailId { get; set; }

        /// <summary>A new card item with the record's values; the areas are copied.</summary>
        public TonnageItem ToCardItem()
        {
            return new TonnageItem
            {
                Id = Id,
                VesselName = VesselName,
                Dwt = Dwt,
                Built = Built,
                OpenArea = new ObservableCollection<AreaItem>(OpenArea),
                OpenDateStart = OpenDateStart,
                OpenDateEnd = OpenDateEnd,
                Details = Details,
                VesselId = VesselId,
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
