/*
 * Defines the shapes the card web API exchanges: label tree nodes, label and card edit requests,
 * search criteria with paging and sorting, paged search results, and card views for tonnage, cargo
 * and TC records. Each card view's static From calls the record's ToCardItem once and copies its
 * fields. It maps area lists through AreaItemObj.From, converts date fields with
 * CardConversions.ToDate and attaches mail info through CardMailInfoObj.From. That last call
 * yields null when the record's mail info is not valid. CardMailInfoObj.ToCardMailInfo goes the
 * other way and runs no validity check.
 */
using LanvaNo.Card;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Web.Apps.Area;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanvaNo.Web.Apps.Card;

// 그룹/라벨 상태 결과
class CardStatusMessageObj
{
    public string Code { get; set; }
    public string Message { get; set; }
}


/// <summary>
/// One node of a label tree. Children starts as an empty list, so a leaf can be serialized or
/// appended to without a null check.
/// </summary>
class LabelNodeObj
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<LabelNodeObj> Children { get; set; } = new();
}

/// <summary>
/// EditLabels reads Type, LabelId, Name and ParentId from this object. ToLabelId is not read there.
/// </summary>
class LabelRequestObj
{
    public string Type { get; set; }
    public int? LabelId { get; set; }
    public string Name { get; set; }
    public int? ParentId  { get; set; }
    public int? ToLabelId { get; set; }
}

class CardIdsRequestObj
{
    public string Type { get; set; }
    public List<int> CardIds  { get; set; }
    public int? LabelId { get; set; }
}

class LabelCardsRequestObj
{
    public string Type { get; set; }
    public int? LabelId { get; set; }
    public List<int> CardIds { get; set; }
}

// 카드 item
class CardItemRequestObj
{
    /// <summary>
    /// The handlers turn Type into a card type through ToCardType, and a null CardId is sent as 0.
    /// </summary>
    public string Type { get; set; }
    public int? CardId { get; set; }
    public bool Starred { get; set; }
}

class CardMailInfoObj
{
    public string AccountSid { get; set; }
    public string MessageId { get; set; }
    public int? ProjectMailId { get; set; }
    /// <summary>
    /// Returns null instead of an object when IsValid reports false, so MailInfo on every card view
    /// can be null and clients must allow for it.
    /// </summary>
    public static CardMailInfoObj From(CardMailInfo mailInfo)
    {
        if (mailInfo.IsValid() == false)
        {
            return null;
        }

        return new CardMailInfoObj()
        {
            AccountSid = mailInfo.AccountSid,
            MessageId = mailInfo.MessageId,
            ProjectMailId = mailInfo.ProjectMailId,
        };
    }

    /// <summary>
    /// Copies the three fields back without checking them, so it can build a CardMailInfo that From
    /// would turn into null.
    /// </summary>
    public CardMailInfo ToCardMailInfo()
    {
        return new CardMailInfo()
        {
            AccountSid = this.AccountSid,
            MessageId = this.MessageId,
            ProjectMailId = this.ProjectMailId
        };    
    }
}


// ====기본 검색 조건====

class CardSearchRequestObj
{
    // 그룹, 라벨 id (미지정 검색 시 null/0)
    public int? LabelId { get; set; }
    // 즐김 카드 선택 여부
    public bool Starred { get; set; }
    // 현재 페이지 번호
    public int PageNumber { get; set; }
    // 검색할 데이터 수 (검색할 페이지에 표시할 데이터 수)
    public int FetchCount { get; set; }
    // 정렬할 필드명
    public string OrderField { get; set; }
    // 정렬 방향
    public string OrderDirection { get; set; }
    // 관련된 메일 정보
    public CardMailInfoObj RelatedMailInfo { get; set; }
}

// ====Tonnage====

class TonnageSearchRequestObj : CardSearchRequestObj
{
    // 다중 지정 가능 (Vessel별 검색)
    public List<int> RelatedVesselIds { get; set; }
}

// 카드 검색 결과
class CardSearchResultObj<T>
{
    // DB 전체 카드 수
    public int TotalCount { get; set; }
    // 전체 paging 개수
    public int PageCount  { get; set; }
    // 해당 페이지
    public int PageNumber { get; set; }
    // 검색 결과
    public List<T> Items { get; set; } = new();
}

/// <summary>
/// Tonnage card as returned to the client. Built, VesselId and the open dates are nullable, so a
/// card can lack them, while Dwt always holds a number.
/// </summary>
class TonnageCardObj
{
    public int Id { get; set; }
    public string VesselName { get; set; }
    public int Dwt { get; set; }
    public int? Built { get; set; }
    public List<AreaItemObj> OpenArea { get; set; }
    public DateTime? OpenDateStart { get; set; }
    public DateTime? OpenDateEnd { get; set; }
    public int? VesselId { get; set; }
    public string Details { get; set; }
    public DateTime? Sent { get; set; }
    public bool Starred { get; set; }
    public CardMailInfoObj MailInfo { get; set; }

    /// <summary>
    /// Id comes from the record itself, and every other field comes from the single card item built
    /// here.
    /// </summary>
    public static TonnageCardObj From(TonnageRecord record)
    {
        var cardItem = record.ToCardItem();
        
        // Select is called on cardItem.OpenArea directly, so a null list throws instead of giving
        // an empty OpenArea. Both open dates pass through CardConversions.ToDate into nullable
        // DateTime values.
        return new TonnageCardObj()
        {
            Id = record.Id,
            VesselName = cardItem.VesselName,
            Dwt = cardItem.Dwt,
            Built = cardItem.Built,
            OpenArea = cardItem.OpenArea.Select(AreaItemObj.From).ToList(),
            OpenDateStart = CardConversions.ToDate(cardItem.OpenDateStart),
            OpenDateEnd = CardConversions.ToDate(cardItem.OpenDateEnd),
            VesselId = cardItem.VesselId,
            Details = cardItem.Details,
            Sent = cardItem.Sent,
            Starred = cardItem.Starred,
            MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
        };
    }
}

// ====Cargo====

class CargoCardObj
{
    public int Id { get; set; }
    public string CargoName { get; set; }
    public int QuantityMin { get; set; }
    public int QuantityMax { get; set; }
    public List<AreaItemObj> LoadingPort { get; set; }
    public List<AreaItemObj> DischargingPort { get; set; }
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public string Details { get; set; }
    public DateTime? Sent { get; set; }
    public bool Starred { get; set; }
    public CardMailInfoObj MailInfo { get; set; }

    /// <summary>
    /// Builds a cargo card the same way as the tonnage view: one ToCardItem call, with the Id taken
    /// from the record.
    /// </summary>
    public static CargoCardObj From(CargoRecord record)
    {
        var cardItem = record.ToCardItem();
        
        // Loading and discharging ports are mapped separately through AreaItemObj.From, so each
        // list keeps its own order and count. LayDay and CancelDay go through
        // CardConversions.ToDate and may end up null.
        return new CargoCardObj()
        {
            Id = record.Id,
            CargoName = cardItem.CargoName,
            QuantityMin = cardItem.QuantityMin,
            QuantityMax = cardItem.QuantityMax,
            LoadingPort = cardItem.LoadingPort.Select(AreaItemObj.From).ToList(),
            DischargingPort = cardItem.DischargingPort.Select(AreaItemObj.From).ToList(),
            LayDay = CardConversions.ToDate(cardItem.LayDay),
            CancelDay = CardConversions.ToDate(cardItem.CancelDay),
            Details = cardItem.Details,
            Sent = cardItem.Sent,
            Starred = cardItem.Starred,
            MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
        };
    }
}

// ====Tc====

class TcCardObj
{
    public int Id { get; set; }
    public string Account { get; set; }
    public int QuantityMin { get; set; }
    public int QuantityMax { get; set; }
    public List<AreaItemObj> DeliveryArea { get; set; }
    public List<AreaItemObj> RedeliveryArea { get; set; }
    public DateTime? LayDay { get; set; }
    public DateTime? CancelDay { get; set; }
    public int DurationMin { get; set; }
    public int DurationMax { get; set; }
    public string Details { get; set; }
    public DateTime? Sent { get; set; }
    public bool Starred { get; set; }
    public CardMailInfoObj MailInfo { get; set; }

    /// <summary>
    /// Builds a TC card from one ToCardItem result, with the Id taken from the record.
    /// </summary>
    public static TcCardObj From(TcRecord record)
    {
        var cardItem = record.ToCardItem();

        // Delivery and redelivery areas are mapped in order through AreaItemObj.From. The quantity
        // and duration bounds are copied unchanged from the card item.
        return new TcCardObj()
        {
            Id = record.Id,
            Account = cardItem.Account,
            QuantityMin = cardItem.QuantityMin,
            QuantityMax = cardItem.QuantityMax,
            DeliveryArea = cardItem.DeliveryArea.Select(AreaItemObj.From).ToList(),
            RedeliveryArea = cardItem.RedeliveryArea.Select(AreaItemObj.From).ToList(),
            LayDay = CardConversions.ToDate(cardItem.LayDay),
            CancelDay = CardConversions.ToDate(cardItem.CancelDay),
            DurationMin = cardItem.DurationMin,
            DurationMax = cardItem.DurationMax,
            Details = cardItem.Details,
            Sent = cardItem.Sent,
            Starred = cardItem.Starred,
            MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
        };
    }
}
