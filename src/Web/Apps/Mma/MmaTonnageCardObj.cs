/*
 * Builds the tonnage card sent to the web client from a tonnage record that carries its mail. From
 * converts the record into a card item and copies the vessel and open-position fields. It maps the
 * open areas to AreaItemObj, converts the open dates with DbValue, and attaches the mail info, the
 * contact and the record's thread criteria. BuildSpeedConsumptions then adds the speed and
 * consumption rows taken from the same card item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Card;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaTonnageCardObj
{
    public int Id { get; set; }
    public string? VesselName { get; set; }
    public int Dwt { get; set; }
    public int? Built { get; set; }
    public List<AreaItemObj> OpenArea { get; set; } = new();
    public DateTime? OpenDateStart { get; set; }
    public DateTime? OpenDateEnd { get; set; }
    public DateTime? Sent { get; set; }
    public bool Read { get; set; }
    public bool Starred { get; set; }
    public bool HasMemo { get; set; }
    public int ThreadCount { get; set; }
    /// <summary>
    /// Copied straight from the record rather than from the card item, and may be null.
    /// </summary>
    public TonnageThreadCriteria? ThreadCriteria { get; set; }
    public CardMailInfoObj MailInfo { get; set; }
    public MmaCardContactObj Contact { get; set; }
    public List<MmaSpeedConsumptionObj> SpeedConsumptions { get; set; } = new();

    /// <summary>
    /// Sent is copied without DbValue, unlike the open dates. An empty OpenArea yields an empty
    /// list.
    /// </summary>
    public static MmaTonnageCardObj From(MmaTonnageRecordWithMail record)
    {
        var item = record.ToCardItem();
        var contactInfo = record.GetCardContactInfo();

        return new ()
        {
            Id = record.Id,
            VesselName = item.VesselName,
            Dwt = item.Dwt,
            Built = item.Built,
            OpenArea = item.OpenArea.Select(AreaItemObj.From).ToList(),
            OpenDateStart = CardConversions.DbValue(item.OpenDateStart),
            OpenDateEnd = CardConversions.DbValue(item.OpenDateEnd),
            Sent = item.Sent,
            Read = item.Read,
            Starred = item.Starred,
            HasMemo = item.HasMemo,
            ThreadCount = item.ThreadCount,
            ThreadCriteria = record.ThreadCriteria,
            MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
            Contact = MmaCardContactObj.Create(contactInfo),
            SpeedConsumptions = BuildSpeedConsumptions(item),
        };
    }

    /// <summary>
    /// Returns an empty list when the item reports no speed and consumption data. Otherwise it
    /// always returns two entries, full speed first and eco second, even when only one of the pairs
    /// holds values.
    /// </summary>
    private static List<MmaSpeedConsumptionObj> BuildSpeedConsumptions(TonnageItem item)
    {
        if (item.IsSpeedAndConsumptionEmpty())
        {
            return new();
        }

        return new()
        {
            MmaSpeedConsumptionObj.From(item.FullSpeed, item.FullBunkerConsumption),
            MmaSpeedConsumptionObj.From(item.EcoSpeed, item.EcoBunkerConsumption),
        };
    }
}
