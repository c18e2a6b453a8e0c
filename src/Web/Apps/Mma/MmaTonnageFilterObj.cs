/*
 * Converts tonnage filters in both directions between MmaTonnageFilter and the web client's shape.
 * From copies the scalar fields, maps the open areas to AreaItemObj, converts the open dates
 * through DbValue, and splits the DWT range into a minimum and a maximum. ToTonnageFilter rebuilds
 * the observable area list and joins the DWT bounds again with CreateDwtItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaTonnageFilterObj
{
    public int? Id { get; set; }
    public string? Name { get; set; }
    public bool UseAlarm { get; set; }
    public string? VesselName { get; set; }
    public string? SenderMail { get; set; }
    public DateTime? OpenDateStart { get; set; }
    public DateTime? OpenDateEnd { get; set; }
    public string? MailAccountSid { get; set; }
    public int? BallastRangeDays { get; set; }
    public List<AreaItemObj> OpenArea { get; set; } = new();
    public int? DwtMin { get; set; }
    public int? DwtMax { get; set; }
    public int? Built { get; set; }
    public int? SentWithin { get; set; }

    /// <summary>
    /// A null DwtItem gives null for both DwtMin and DwtMax. An empty open area list maps to an
    /// empty list.
    /// </summary>
    public static MmaTonnageFilterObj From(MmaTonnageFilter filter)
    {
        return new MmaTonnageFilterObj
        {
            Id = filter.Id,
            Name = filter.Name,
            UseAlarm = filter.UseAlarm,
            VesselName = filter.VesselName,
            SenderMail = filter.SenderMail,
            OpenDateStart = CardConversions.DbValue(filter.OpenDateStart),
            OpenDateEnd = CardConversions.DbValue(filter.OpenDateEnd),
            MailAccountSid = filter.MailAccountSid,
            BallastRangeDays = filter.BallastRangeDays,
            OpenArea = filter.OpenAreaList.Select(AreaItemObj.From).ToList(),
            DwtMin = filter.DwtItem?.Minimum,
            DwtMax = filter.DwtItem?.Maximum,
            Built = filter.Built,
            SentWithin = filter.SentWithin,
        };
    }

    /// <summary>
    /// The open dates are copied unchanged; only From applies DbValue. Either DWT bound may be null
    /// when it is passed to CreateDwtItem.
    /// </summary>
    public MmaTonnageFilter ToTonnageFilter()
    {
        return new MmaTonnageFilter
        {
            Id = this.Id,
            Name = this.Name,
            UseAlarm = this.UseAlarm,
            VesselName = this.VesselName,
            SenderMail = this.SenderMail,
            OpenDateStart = this.OpenDateStart,
            OpenDateEnd = this.OpenDateEnd,
            MailAccountSid = this.MailAccountSid,
            BallastRangeDays = this.BallastRangeDays,
            OpenAreaList = CardConversions.ToObservableAreas(this.OpenArea),
            DwtItem = CardConversions.CreateDwtItem(this.DwtMin, this.DwtMax),
            Built = this.Built,
            SentWithin = this.SentWithin,
        };
    }
}
