/*
 * Converts cargo filters in both directions between the domain CargoFilter and the shape exchanged
 * with the web client. From copies the scalar fields, maps the port lists to AreaItemObj, converts
 * the lay and cancel days with DbValue, and splits the quantity range into separate minimum and
 * maximum values. ToCargoFilter reverses this: the port lists become observable area collections
 * and the two quantity bounds are joined again through CreateDwtItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaCargoFilterObj
{
    public int? Id { get; set; }
    public string? Name { get; set; }
    public bool UseAlarm { get; set; }
    public string? CargoName { get; set; }
    public string? SenderMail { get; set; }
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public string? MailAccountSid { get; set; }
    public int? LoadingBallastRangeDays { get; set; }
    public List<AreaItemObj> LoadingPort { get; set; } = new();
    public int? DischargingBallastRangeDays { get; set; }
    public List<AreaItemObj> DischargingPort { get; set; } = new();
    public int? QuantityMin { get; set; }
    public int? QuantityMax { get; set; }
    public int? SentWithin { get; set; }
    /// <summary>
    /// Id of a linked Tc filter, copied unchanged in both directions.
    /// </summary>
    public int? LinkedTcFilterId { get; set; }

    /// <summary>
    /// A null QuantityItem gives null for both QuantityMin and QuantityMax. Empty port lists map to
    /// empty lists.
    /// </summary>
    public static MmaCargoFilterObj From(CargoFilter filter)
    {
        return new MmaCargoFilterObj
        {
            Id = filter.Id,
            Name = filter.Name,
            UseAlarm = filter.UseAlarm,
            CargoName = filter.CargoName,
            SenderMail = filter.SenderMail,
            LayDay = CardConversions.DbValue(filter.LayDay),
            CancelDay = CardConversions.DbValue(filter.CancelDay),
            MailAccountSid = filter.MailAccountSid,
            LoadingBallastRangeDays = filter.LoadingBallastRangeDays,
            LoadingPort = filter.LoadingPortList.Select(AreaItemObj.From).ToList(),
            DischargingBallastRangeDays = filter.DischargingBallastRangeDays,
            DischargingPort = filter.DischargingPortList.Select(AreaItemObj.From).ToList(),
            QuantityMin = filter.QuantityItem?.Minimum,
            QuantityMax = filter.QuantityItem?.Maximum,
            SentWithin = filter.SentWithin,
            LinkedTcFilterId = filter.LinkedTcFilterId,
        };
    }

    /// <summary>
    /// Lay and cancel days are copied unchanged here; only From applies DbValue. The quantity
    /// bounds are handed to CreateDwtItem as they are, and either of them may be null.
    /// </summary>
    public CargoFilter ToCargoFilter()
    {
        return new CargoFilter
        {
            Id = this.Id,
            Name = this.Name,
            UseAlarm = this.UseAlarm,
            CargoName = this.CargoName,
            SenderMail = this.SenderMail,
            LayDay = this.LayDay,
            CancelDay = this.CancelDay,
            MailAccountSid = this.MailAccountSid,
            LoadingBallastRangeDays = this.LoadingBallastRangeDays,
            LoadingPortList = CardConversions.ToObservableAreas(this.LoadingPort),
            DischargingBallastRangeDays = this.DischargingBallastRangeDays,
            DischargingPortList = CardConversions.ToObservableAreas(this.DischargingPort),
            QuantityItem = CardConversions.CreateDwtItem(this.QuantityMin, this.QuantityMax),
            SentWithin = this.SentWithin,
            LinkedTcFilterId = this.LinkedTcFilterId,
        };
    }
}
