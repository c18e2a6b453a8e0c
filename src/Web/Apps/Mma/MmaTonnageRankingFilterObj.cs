/*
 * Converts tonnage ranking filters in both directions between MmaTonnageRankingFilter and the web
 * client's shape. The filter combines vessel criteria (name, built) with cargo criteria: cargo
 * name, quantity range, loading and discharging ports with their ballast range days, and lay and
 * cancel days. It also holds sender and mail account criteria. From maps the port lists to
 * AreaItemObj, converts the lay and cancel days through DbValue, and splits the quantity range.
 * ToRankingFilter rebuilds the observable port lists and joins the quantity bounds again with
 * CreateDwtItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaTonnageRankingFilterObj
{
    public int? Id { get; set; }
    public string? Name { get; set; }
    public bool UseAlarm { get; set; }
    public string? VesselName { get; set; }
    public int? Built { get; set; }
    public string? CargoName { get; set; }
    /// <summary>
    /// Held as two separate bounds here; the domain filter keeps them as one QuantityItem.
    /// </summary>
    public int? QuantityMin { get; set; }
    public int? QuantityMax { get; set; }
    public int? LoadingBallastRangeDays { get; set; }
    public List<AreaItemObj> LoadingPort { get; set; } = new();
    public int? DischargingBallastRangeDays { get; set; }
    public List<AreaItemObj> DischargingPort { get; set; } = new();
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public string? SenderMail { get; set; }
    public string? MailAccountSid { get; set; }
    public int? SentWithin { get; set; }

    /// <summary>
    /// A null QuantityItem leaves both QuantityMin and QuantityMax null. The port lists keep their
    /// order, and an empty list stays empty.
    /// </summary>
    public static MmaTonnageRankingFilterObj From(MmaTonnageRankingFilter filter)
    {
        return new MmaTonnageRankingFilterObj
        {
            Id = filter.Id,
            Name = filter.Name,
            UseAlarm = filter.UseAlarm,
            VesselName = filter.VesselName,
            Built = filter.Built,
            CargoName = filter.CargoName,
            QuantityMin = filter.QuantityItem?.Minimum,
            QuantityMax = filter.QuantityItem?.Maximum,
            LoadingBallastRangeDays = filter.LoadingBallastRangeDays,
            LoadingPort = filter.LoadingPortList.Select(AreaItemObj.From).ToList(),
            DischargingBallastRangeDays = filter.DischargingBallastRangeDays,
            DischargingPort = filter.DischargingPortList.Select(AreaItemObj.From).ToList(),
            LayDay = CardConversions.DbValue(filter.LayDay),
            CancelDay = CardConversions.DbValue(filter.CancelDay),
            SenderMail = filter.SenderMail,
            MailAccountSid = filter.MailAccountSid,
            SentWithin = filter.SentWithin,
        };
    }

    /// <summary>
    /// Lay and cancel days are copied unchanged; only From runs them through DbValue. Either
    /// quantity bound may be null when it is passed to CreateDwtItem.
    /// </summary>
    public MmaTonnageRankingFilter ToRankingFilter()
    {
        return new MmaTonnageRankingFilter
        {
            Id = this.Id,
            Name = this.Name,
            UseAlarm = this.UseAlarm,
            VesselName = this.VesselName,
            Built = this.Built,
            CargoName = this.CargoName,
            QuantityItem = CardConversions.CreateDwtItem(this.QuantityMin, this.QuantityMax),
            LoadingBallastRangeDays = this.LoadingBallastRangeDays,
            LoadingPortList = CardConversions.ToObservableAreas(this.LoadingPort),
            DischargingBallastRangeDays = this.DischargingBallastRangeDays,
            DischargingPortList = CardConversions.ToObservableAreas(this.DischargingPort),
            LayDay = this.LayDay,
            CancelDay = this.CancelDay,
            SenderMail = this.SenderMail,
            MailAccountSid = this.MailAccountSid,
            SentWithin = this.SentWithin,
        };
    }
}
