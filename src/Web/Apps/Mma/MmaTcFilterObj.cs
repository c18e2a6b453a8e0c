/*
 * Converts Tc filters in both directions between the domain TcFilter and the web client's shape.
 * From copies the scalar fields, including the duration bounds, and maps the delivery and
 * redelivery areas to AreaItemObj lists. It also applies DbValue to the lay and cancel days and
 * splits the quantity item into a minimum and a maximum. ToTcFilter rebuilds the observable area
 * lists and joins the quantity bounds again through CreateDwtItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaTcFilterObj
{
    public int? Id { get; set; }
    public string? Name { get; set; }
    public bool UseAlarm { get; set; }
    public string? Account { get; set; }
    public string? SenderMail { get; set; }
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public string? MailAccountSid { get; set; }
    public int? DeliveryBallastRangeDays { get; set; }
    public List<AreaItemObj> DeliveryArea { get; set; } = new();
    public int? RedeliveryBallastRangeDays { get; set; }
    public List<AreaItemObj> RedeliveryArea { get; set; } = new();
    public int? QuantityMin { get; set; }
    public int? QuantityMax { get; set; }
    /// <summary>
    /// Duration bounds travel as two plain values in both directions, unlike quantity, which the
    /// domain holds as one combined item.
    /// </summary>
    public int? DurationMin { get; set; }
    public int? DurationMax { get; set; }
    public int? SentWithin { get; set; }

    /// <summary>
    /// A null QuantityItem leaves both quantity bounds null. Area lists keep their order, and an
    /// empty list stays empty.
    /// </summary>
    public static MmaTcFilterObj From(TcFilter filter)
    {
        return new MmaTcFilterObj
        {
            Id = filter.Id,
            Name = filter.Name,
            UseAlarm = filter.UseAlarm,
            Account = filter.Account,
            SenderMail = filter.SenderMail,
            LayDay = CardConversions.DbValue(filter.LayDay),
            CancelDay = CardConversions.DbValue(filter.CancelDay),
            MailAccountSid = filter.MailAccountSid,
            DeliveryBallastRangeDays = filter.DeliveryBallastRangeDays,
            DeliveryArea = filter.DeliveryAreaList.Select(AreaItemObj.From).ToList(),
            RedeliveryBallastRangeDays = filter.RedeliveryBallastRangeDays,
            RedeliveryArea = filter.RedeliveryAreaList.Select(AreaItemObj.From).ToList(),
            QuantityMin = filter.QuantityItem?.Minimum,
            QuantityMax = filter.QuantityItem?.Maximum,
            DurationMin = filter.DurationMin,
            DurationMax = filter.DurationMax,
            SentWithin = filter.SentWithin,
        };
    }

    /// <summary>
    /// Lay and cancel days are copied unchanged; only From runs them through DbValue. Either
    /// quantity bound may be null when it is passed to CreateDwtItem.
    /// </summary>
    public TcFilter ToTcFilter()
    {
        return new TcFilter
        {
            Id = this.Id,
            Name = this.Name,
            UseAlarm = this.UseAlarm,
            Account = this.Account,
            SenderMail = this.SenderMail,
            LayDay = this.LayDay,
            CancelDay = this.CancelDay,
            MailAccountSid = this.MailAccountSid,
            DeliveryBallastRangeDays = this.DeliveryBallastRangeDays,
            DeliveryAreaList = CardConversions.ToObservableAreas(this.DeliveryArea),
            RedeliveryBallastRangeDays = this.RedeliveryBallastRangeDays,
            RedeliveryAreaList = CardConversions.ToObservableAreas(this.RedeliveryArea),
            QuantityItem = CardConversions.CreateDwtItem(this.QuantityMin, this.QuantityMax),
            DurationMin = this.DurationMin,
            DurationMax = this.DurationMax,
            SentWithin = this.SentWithin,
        };
    }
}
