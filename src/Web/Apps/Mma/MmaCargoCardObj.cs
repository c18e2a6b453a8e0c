/*
 * Builds the cargo card sent to the web client from a cargo record that carries its mail. From
 * first turns the record into a card item and reads the contact info from the record. It then
 * copies the cargo fields, maps each loading and discharging port through AreaItemObj.From, and
 * passes the lay and cancel days through CardConversions.DbValue. Mail metadata and the contact
 * come from the record itself, not from the card item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Types.Area;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Card;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaCargoCardObj
{
    public int Id { get; set; }
    public string? CargoName { get; set; }
    public int QuantityMin { get; set; }
    public int QuantityMax { get; set; }
    public List<AreaItemObj> LoadingPort { get; set; } = new();
    public List<AreaItemObj> DischargingPort { get; set; } = new();
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public DateTime? Sent { get; set; }
    public bool Read { get; set; }
    public bool Starred { get; set; }
    public bool HasMemo { get; set; }
    public int ThreadCount { get; set; }
    public CardMailInfoObj MailInfo { get; set; }
    public MmaCardContactObj Contact { get; set; }

    /// <summary>
    /// Port lists keep the card item's order, and an empty port list yields an empty list. Sent is
    /// copied without DbValue, unlike the lay and cancel days.
    /// </summary>
    public static MmaCargoCardObj From(MmaCargoRecordWithMail record)
    {
        var item = record.ToCardItem();
        var contactInfo = record.GetCardContactInfo();

        return new()
        {
            Id = record.Id,
            CargoName = item.CargoName,
            QuantityMin = item.QuantityMin,
            QuantityMax = item.QuantityMax,
            LoadingPort = item.LoadingPort.Select(AreaItemObj.From).ToList(),
            DischargingPort = item.DischargingPort.Select(AreaItemObj.From).ToList(),
            LayDay = CardConversions.DbValue(item.LayDay),
            CancelDay = CardConversions.DbValue(item.CancelDay),
            Sent = item.Sent,
            Read = item.Read,
            Starred = item.Starred,
            HasMemo = item.HasMemo,
            ThreadCount = item.ThreadCount,
            MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
            Contact = MmaCardContactObj.Create(contactInfo),
        };
    }
}
