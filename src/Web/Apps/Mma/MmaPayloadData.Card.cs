using LanvaNo.Mma.Records.Tc;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Card;
using Jaldevo.Types;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.Web.Apps.Mma
{
    /// <summary>
    /// Payload: MmaCardRequestObj
    /// </summary>
    class MmaCardRequestObj
    {
        /// <summary>
        /// Optional (.NET API Tonnage/Cargo/TC CardId)
        /// </summary>
        public int? CardId { get; set; }

        /// <summary>
        /// Optional (.NET API FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Optional (.NET API ThreadCriteria)
        /// </summary>
        public TonnageThreadCriteria? ThreadCriteria { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardStarredRequestObj
    /// </summary>
    class MmaCardStarredRequestObj
    {
        /// <summary>
        /// Required (.NET API Tonnage/Cargo/TC CardId)
        /// </summary>
        public int? CardId { get; set; }

        /// <summary>
        /// Required (JS Boolean)
        /// </summary>
        public bool Starred { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardMemoRequestObj
    /// </summary>
    class MmaCardMemoRequestObj
    {
        /// <summary>
        /// Required (.NET API Tonnage/Cargo/TC CardId)
        /// </summary>
        public int? CardId { get; set; }

        /// <summary>
        /// Required (JS String)
        /// </summary>
        public string Memo { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardRefObj
    /// </summary>
    class MmaCardRefObj
    {
        public int Id { get; set; }

        public bool CanAddNewCard { get; set; }

        /// <summary>
        /// Optional (.NET API Tonnage/Cargo/TC CardId)
        /// </summary>
        public int? CardId { get; set; }

        /// <summary>
        /// Required (JS Boolean)
        /// </summary>
        public bool HasDetailItems { get; set; }

        /// <summary>
        /// Optional (.NET API ThreadCriteria)
        /// </summary>
        public TonnageThreadCriteria? ThreadCriteria { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardsRequestObj
    /// </summary>
    class MmaCardsRequestObj
    {
        /// <summary>
        /// Optional (.NET API FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required (.NET API List Of MmaCardRefObj)
        /// </summary>
        public List<MmaCardRefObj> Cards { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardsDeletedRequestObj
    /// </summary>
    class MmaCardsDeletedRequestObj : MmaCardsRequestObj
    {
        /// <summary>
        /// Required (JS Boolean)
        /// </summary>
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Payload: MmaFilterCardsRequestObj
    /// </summary>
    class MmaFilterCardsRequestObj
    {
        /// <summary>
        /// Optional (.NET API TonnageRanking/Tonnage/Cargo/TC FilterType)
        /// </summary>
        public string FilterType { get; set; }

        /// <summary>
        /// Optional (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int FetchCount { get; set; }

        /// <summary>
        /// Optional (.NET API Tonnage/Cargo/TC OrderField)
        /// </summary>
        public string OrderField { get; set; }

        /// <summary>
        /// Optional (.NET API ListSortDirection)
        /// </summary>
        public string OrderDirection { get; set; }
    }

    /// <summary>
    /// Payload: MmaCompleteCardSelectionRequestObj
    /// </summary>
    class MmaCompleteCardSelectionRequestObj
    {
        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterType)
        /// </summary>
        public string FilterType { get; set; }

        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<int> CardIds { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardSelectionStatusObj
    /// </summary>
    class MmaCardSelectionStatusObj
    {
        /// <summary>
        /// Required
        /// </summary>
        public bool HasMmaLicense { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public string PromotionUrl { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardFilterListObj
    /// </summary>
    class MmaCardFilterListObj
    {
        /// <summary>
        /// Required
        /// </summary>
        public List<MmaTonnageRankingFilterObj> TonnageRankingFilters { get; set; }
            = new List<MmaTonnageRankingFilterObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaTonnageFilterObj> TonnageFilters { get; set; }
            = new List<MmaTonnageFilterObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaCargoFilterObj> CargoFilters { get; set; }
            = new List<MmaCargoFilterObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaTcFilterObj> TcFilters { get; set; }
            = new List<MmaTcFilterObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaMailAccountObj> MailAccounts { get; set; }
            = new List<MmaMailAccountObj>();
    }

    /// <summary>
    /// Payload: MmaCardSelectionItemObj
    /// </summary>
    class MmaCardSelectionItemObj<T>
    {
        /// <summary>
        /// Required
        /// </summary>
        public T Card { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public string InsertFailure { get; set; }
    }

    /// <summary>
    /// Payload: MmaInitialDataObj
    /// </summary>
    class MmaInitialDataObj
    {
        public int? CurrentCardId { get; set; }

        public bool HasLocalData { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public MmaStatusObj Status { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public MmaAnalysisObj Analysis { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaMailAccountObj> MailAccounts { get; set; }
            = new List<MmaMailAccountObj>();

        /// <summary>
        /// Required - DWT Preset List
        /// </summary>
        public List<DwtPresetObj> DwtPresets { get; set; }
            = new List<DwtPresetObj>();

        /// <summary>
        /// Required
        /// </summary>
        public bool CanImportMma { get; set; }
    }

    /// <summary>
    /// Payload: MmaAnalysisObj
    /// </summary>
    class MmaAnalysisObj
    {
        public bool HasValue { get; set; }

        public int MessageCount { get; set; }

        public int IncomingMessageCount { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool IsAnalyzing { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public System.DateTime? ResumeTime { get; set; }
    }

    /// <summary>
    /// Payload: MmaFilterSelectionObj
    /// </summary>
    class MmaFilterSelectionObj
    {
        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterType)
        /// </summary>
        public string FilterType { get; set; }

        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int FilterId { get; set; }
    }

    /// <summary>
    /// Payload: MmaStatusObj
    /// </summary>
    class MmaStatusObj
    {
        public string Text { get; set; }

        public bool CanRefresh { get; set; }

        public bool IsMutating { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool IsLoading { get; set; }

        /// <summary>
        /// Required - A higher version wuan .net app has created the database.
        /// </summary>
        public bool IsUpperVersionDatabase { get; set; }
    }

    /// <summary>
    /// Payload: MmaMailAccountObj
    /// </summary>
    class MmaMailAccountObj
    {
        public MmaMailAccountObj() { }

        /// <summary>The analysis account of that id, with its address as the mail accounts hold it (none for an account they don't hold).</summary>
        public MmaMailAccountObj(string sid)
        {
            Sid = sid;
            Email = LanvaNo.Types.Mail.MailStore.Active.Accounts.FirstOrDefault(account => account.Sid == sid)?.EmailAddress;
        }

        /// <summary>
        /// Required (.NET API Mail AccountSid)
        /// </summary>
        public string Sid { get; set; }

        /// <summary>
        /// Required (.NET API Mail AccountEmail)
        /// </summary>
        public string Email { get; set; }
    }

    /// <summary>
    /// Payload: MmaTreeObj - ５データカード管理ポップアップ専用
    /// </summary>
    class MmaTreeObj
    {
        /// <summary>
        /// Required
        /// </summary>
        public List<MmaTreeRootObj> Roots { get; set; }
            = new List<MmaTreeRootObj>();
    }

    /// <summary>
    /// Payload: MmaTreeRootObj - ５データカード管理ポップアップ専用
    /// </summary>
    class MmaTreeRootObj
    {
        /// <summary>
        /// Required - Data card type code. Possible values are MmaTonnageRanking/MmaTonnage/MmaCargo/MmaTc.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaTreeFolderObj> Folders { get; set; }
            = new List<MmaTreeFolderObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaFilterNodeObj> Filters { get; set; }
            = new List<MmaFilterNodeObj>();

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaUnanalyzedAccountObj> Accounts { get; set; }
            = new List<MmaUnanalyzedAccountObj>();
    }

    /// <summary>
    /// Payload: MmaTreeFolderObj - ５データカード管理ポップアップ専用
    /// </summary>
    class MmaTreeFolderObj
    {
        /// <summary>
        /// Required - Filter type code. Possible values are Filter/Search.
        /// </summary>
        public string FilterType { get; set; }

        /// <summary>
        /// Required - Card type code. Possible values are Tonnage/Cargo/TC.
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool HasNewCard { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<MmaFilterNodeObj> Filters { get; set; }
            = new List<MmaFilterNodeObj>();
    }

    /// <summary>
    /// Whether a filter tree's node is opened.
    /// </summary>
    public class MmaFilterNodeStateObj
    {
        public bool Opened { get; set; }
    }
    /// <summary>
    /// Payload: MmaFilterNodeObj - ５データカード管理ポップアップ専用
    /// </summary>
    public class MmaFilterNodeObj
    {
        public MmaFilterNodeStateObj State { get; set; }
        public string Icon { get; set; }
        public int FilterUid { get; set; }
        public string FilterName { get; set; }
        public int? FilterParentUid { get; set; }
        public bool CanRename { get; set; }
        public bool CanDelete { get; set; }
        public bool CanMove { get; set; }
        public bool CanInsert { get; set; }
        public string ProjectFilterPath { get; set; }
        public string CardFilterPath { get; set; }
        public bool IsUsing { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool UseAlarm { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool HasNewCard { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool Outdated { get; set; }
    }

    /// <summary>
    /// Payload: MmaCardKeyObj
    /// </summary>
    class MmaCardKeyObj
    {
        /// <summary>
        /// Required - Data card type code. Possible values are MmaTonnage/MmaCargo/MmaTc.
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int CardId { get; set; }
    }

    /// <summary>
    /// Payload: MmaSearchResultObj
    /// </summary>
    class MmaSearchResultObj<T>
    {
        /// <summary>
        /// Required
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<T> Items { get; set; }
            = new List<T>();
    }

    /// <summary>
    /// Payload: MmaSearchRequestObj
    /// </summary>
    class MmaSearchRequestObj
    {
        public int Top { get; set; }

        public int Skip { get; set; }

        public string Keyword { get; set; }

        public string ProjectGrp { get; set; }

        public string Pjso { get; set; }

        public string Group { get; set; }

        public string Sorts { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool Starred { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool HasMemo { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public int FetchCount { get; set; }

        /// <summary>
        /// Optional (.NET API Tonnage/Cargo/TC OrderField)
        /// </summary>
        public string OrderField { get; set; }

        /// <summary>
        /// Optional (.NET API ListSortDirection)
        /// </summary>
        public string OrderDirection { get; set; }
    }

    /// <summary>
    /// Payload: MmaFilterRequestObj
    /// </summary>
    class MmaFilterRequestObj
    {
        /// <summary>
        /// Optional (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }
    }

    /// <summary>
    /// Payload: MmaFilterNameRequestObj
    /// </summary>
    class MmaFilterNameRequestObj
    {
        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Payload: MmaFilterAlarmRequestObj
    /// </summary>
    class MmaFilterAlarmRequestObj
    {
        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool UseAlarm { get; set; }
    }

    /// <summary>
    /// Payload: MmaMoveFilterRequestObj
    /// </summary>
    class MmaMoveFilterRequestObj
    {
        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? FilterId { get; set; }

        /// <summary>
        /// Required (.NET API TonnageRanking/Tonnage/Cargo/TC FilterId)
        /// </summary>
        public int? TargetFilterId { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public bool InsertBefore { get; set; }
    }

    /// <summary>
    /// Payload: MmaHistorySearchResultObj
    /// </summary>
    class MmaHistorySearchResultObj<T>
    {
        /// <summary>
        /// Required
        /// </summary>
        public bool HasMore { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        public List<T> Items { get; set; }
            = new List<T>();
    }

    class MmaHistoryVesselSearchRequestObj
    {
        public string VesselName { get; set; }

        public int? DwtMin { get; set; }

        public int? DwtMax { get; set; }

        public int? Built { get; set; }

        /// <summary>
        /// Number of rows to return for one request.
        /// </summary>
        public int FetchCount { get; set; }

        public string AfterVesselName { get; set; }
    }

    class MmaHistoryVesselObj
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Dwt is always present in the payload, while Built stays nullable and may be absent.
        /// </summary>
        public int Dwt { get; set; }

        public int? Built { get; set; }

        /// <summary>
        /// Flat field copy. A null vessel throws NullReferenceException.
        /// </summary>
        public static MmaHistoryVesselObj From(
            TonnageHistoryVesselData vessel)
        {
            return new MmaHistoryVesselObj()
            {
                Id = vessel.Id,
                Name = vessel.Name,
                Dwt = vessel.Dwt,
                Built = vessel.Built,
            };
        }
    }

    /// <summary>
    /// Request for the open-position history of one vessel, limited to FetchCount rows.
    /// </summary>
    class MmaOpenHistorySearchRequestObj
    {
        public int? VesselId { get; set; }

        public int FetchCount { get; set; }

        public System.DateTime? BeforeOpenDateStart { get; set; }
    }

    /// <summary>
    /// Payload: MmaTcCardObj
    /// </summary>
    class MmaTcCardObj
    {
        public int Id { get; set; }
        public string Account { get; set; }
        public int QuantityMin { get; set; }
        public int QuantityMax { get; set; }
        public List<AreaItemObj> DeliveryArea { get; set; }
            = new List<AreaItemObj>();
        public List<AreaItemObj> RedeliveryArea { get; set; }
            = new List<AreaItemObj>();
        public System.DateTime? LayDay { get; set; }
        public System.DateTime? CancelDay { get; set; }
        public int DurationMin { get; set; }
        public int DurationMax { get; set; }
        public System.DateTime? Sent { get; set; }
        public bool Read { get; set; }
        public bool Starred { get; set; }
        public bool HasMemo { get; set; }
        public int ThreadCount { get; set; }
        public CardMailInfoObj MailInfo { get; set; }
        public MmaCardContactObj Contact { get; set; }

        public static MmaTcCardObj From(MmaTcRecordWithMail record)
        {
            // The card item is built once and its fields are copied from it. Mail and contact info
            // are read from the record itself.
            TcItem item = record.ToCardItem();
            return new MmaTcCardObj
            {
                Id = ((MmaTcRecord)record).Id,
                Account = item.Account,
                QuantityMin = item.QuantityMin,
                QuantityMax = item.QuantityMax,
                DeliveryArea = item.DeliveryArea.Select(AreaItemObj.From).ToList(),
                RedeliveryArea = item.RedeliveryArea.Select(AreaItemObj.From).ToList(),
                LayDay = CardConversions.NormalizeDate(item.LayDay),
                CancelDay = CardConversions.NormalizeDate(item.CancelDay),
                DurationMin = item.DurationMin,
                DurationMax = item.DurationMax,
                Sent = item.Sent,
                Read = item.Read,
                Starred = item.Starred,
                HasMemo = item.HasMemo,
                ThreadCount = item.ThreadCount,
                MailInfo = CardMailInfoObj.From(record.GetCardMailInfo()),
                Contact = MmaCardContactObj.Create(record.GetCardContactInfo()),
            };
        }
    }

    /// <summary>
    /// Payload: MmaCardContactObj
    /// </summary>
    class MmaCardContactObj
    {
        public string From { get; set; }
        public string Mail { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }

        /// <summary>
        /// A null input yields null instead of an empty object, which lets the payload distinguish
        /// "no contact" from "contact with blank fields".
        /// </summary>
        public static MmaCardContactObj Create(CardContactInfo contactInfo)
        {
            if (contactInfo is null)
            {
                return null;
            }

            return new MmaCardContactObj
            {
                From = contactInfo.From,
                Mail = contactInfo.Mail,
                Phone = contactInfo.Phone,
                Mobile = contactInfo.Mobile,
            };
        }
    }

    /// <summary>
    /// トン数情報カードレコードポップアップの新規・編集データ
    /// </summary>
    class MmaTonnageEditObj
    {
        /// <summary>
        /// 新規時はnull
        /// </summary>
        public int? Id { get; set; }

        public string VesselName { get; set; }
        public int Dwt { get; set; }
        public int? Built { get; set; }
        public List<AreaItemObj> OpenArea { get; set; }
            = new List<AreaItemObj>();
        public System.DateTime? OpenDateStart { get; set; }
        public System.DateTime? OpenDateEnd { get; set; }
        public List<MmaSpeedConsumptionObj> Speeds { get; set; }
            = new List<MmaSpeedConsumptionObj>();

        /// <summary>
        /// Produces the two-element Speeds list that ApplyTo expects, with full speed first and eco
        /// second. Dates pass through NormalizeDate, and the areas are converted element by
        /// element.
        /// </summary>
        public static MmaTonnageEditObj From(TonnageItem item)
        {
            return new MmaTonnageEditObj
            {
                Id = item.Id,
                VesselName = item.VesselName,
                Dwt = item.Dwt,
                Built = item.Built,
                OpenArea = item.OpenArea.Select(AreaItemObj.From).ToList(),
                OpenDateStart = CardConversions.NormalizeDate(item.OpenDateStart),
                OpenDateEnd = CardConversions.NormalizeDate(item.OpenDateEnd),
                Speeds = new List<MmaSpeedConsumptionObj>
                {
                    MmaSpeedConsumptionObj.From(item.FullSpeed, item.FullBunkerConsumption),
                    MmaSpeedConsumptionObj.From(item.EcoSpeed, item.EcoBunkerConsumption),
                }
            };
        }

        /// <summary>
        /// Writes the edited fields back onto an existing item. Id is never copied, so the item
        /// keeps its own identity whatever the payload sends. Dates are stored as received, without
        /// the NormalizeDate step that From applies on the way out.
        /// </summary>
        public void ApplyTo(TonnageItem item)
        {
            item.VesselName = this.VesselName;
            item.Dwt = this.Dwt;
            item.Built = this.Built;
            // The area list is replaced with a new observable collection rather than merged, so
            // anything bound to the old collection instance stops seeing changes.
            item.OpenArea = CardConversions.ToObservableAreas(this.OpenArea);
            item.OpenDateStart = this.OpenDateStart;
            item.OpenDateEnd = this.OpenDateEnd;
            // Speeds is read by position. Index 0 is always the full-speed entry and index 1 the
            // eco entry, the same order From builds them in, so reordering either side swaps full
            // and eco data. A list with fewer than two entries throws ArgumentOutOfRangeException
            // here, after the fields above have already been written to the item. Entries past the
            // second are ignored.
            Speeds[0].ApplyTo(item.FullSpeed, item.FullBunkerConsumption);
            Speeds[1].ApplyTo(item.EcoSpeed, item.EcoBunkerConsumption);
        }
    }

    /// <summary>
    /// Wraps the edited card under a Card property, so the payload shape is { Card: {...} }.
    /// </summary>
    class MmaTonnageSaveRequestObj
    {
        public MmaTonnageEditObj Card { get; set; }
    }

    /// <summary>
    /// 積荷情報カードレコードポップアップの新規・編集データ
    /// </summary>
    class MmaCargoEditObj
    {
        /// <summary>
        /// 新規時はnull
        /// </summary>
        public int? Id { get; set; }

        public string CargoName { get; set; }
        public int QuantityMin { get; set; }
        public int QuantityMax { get; set; }
        public List<AreaItemObj> LoadingPort { get; set; }
            = new List<AreaItemObj>();
        public List<AreaItemObj> DischargingPort { get; set; }
            = new List<AreaItemObj>();
        public System.DateTime? LayDay { get; set; }
        public System.DateTime? CancelDay { get; set; }

        /// <summary>
        /// Dates pass through NormalizeDate on the way out. ApplyTo writes them back unchanged.
        /// </summary>
        public static MmaCargoEditObj From(CargoItem item)
        {
            return new MmaCargoEditObj
            {
                Id = item.Id,
                CargoName = item.CargoName,
                QuantityMin = item.QuantityMin,
                QuantityMax = item.QuantityMax,
                LoadingPort = item.LoadingPort.Select(AreaItemObj.From).ToList(),
                DischargingPort = item.DischargingPort.Select(AreaItemObj.From).ToList(),
                LayDay = CardConversions.NormalizeDate(item.LayDay),
                CancelDay = CardConversions.NormalizeDate(item.CancelDay),
            };
        }

        /// <summary>
        /// Id is left untouched, and both port lists are replaced with new observable collections.
        /// </summary>
        public void ApplyTo(CargoItem item)
        {
            item.CargoName = this.CargoName;
            item.QuantityMin = this.QuantityMin;
            item.QuantityMax = this.QuantityMax;
            item.LoadingPort = CardConversions.ToObservableAreas(this.LoadingPort);
            item.DischargingPort = CardConversions.ToObservableAreas(this.DischargingPort);
            item.LayDay = this.LayDay;
            item.CancelDay = this.CancelDay;
        }
    }

    /// <summary>
    /// Same wrapper shape as the tonnage save request.
    /// </summary>
    class MmaCargoSaveRequestObj
    {
        public MmaCargoEditObj Card { get; set; }
    }

    /// <summary>
    /// 傭船情報カードレコードポップアップの新規・編集データ
    /// </summary>
    class MmaTcEditObj
    {
        /// <summary>
        /// 新規時はnull
        /// </summary>
        public int? Id { get; set; }

        public string Account { get; set; }
        public int QuantityMin { get; set; }
        public int QuantityMax { get; set; }
        public List<AreaItemObj> DeliveryArea { get; set; }
            = new List<AreaItemObj>();
        public List<AreaItemObj> RedeliveryArea { get; set; }
            = new List<AreaItemObj>();
        public System.DateTime? LayDay { get; set; }
        public System.DateTime? CancelDay { get; set; }
        public int DurationMin { get; set; }
        public int DurationMax { get; set; }

        /// <summary>
        /// Same conversion pattern as the tonnage and cargo edits: areas are mapped per element and
        /// LayDay/CancelDay are normalized.
        /// </summary>
        public static MmaTcEditObj From(TcItem item)
        {
            return new MmaTcEditObj
            {
                Id = item.Id,
                Account = item.Account,
                QuantityMin = item.QuantityMin,
                QuantityMax = item.QuantityMax,
                DeliveryArea = item.DeliveryArea.Select(AreaItemObj.From).ToList(),
                RedeliveryArea = item.RedeliveryArea.Select(AreaItemObj.From).ToList(),
                LayDay = CardConversions.NormalizeDate(item.LayDay),
                CancelDay = CardConversions.NormalizeDate(item.CancelDay),
                DurationMin = item.DurationMin,
                DurationMax = item.DurationMax,
            };
        }

        /// <summary>
        /// Id is not copied. Quantity and duration ranges are stored exactly as sent, with no check
        /// that the minimum is at or below the maximum.
        /// </summary>
        public void ApplyTo(TcItem item)
        {
            item.Account = this.Account;
            item.QuantityMin = this.QuantityMin;
            item.QuantityMax = this.QuantityMax;
            item.DeliveryArea = CardConversions.ToObservableAreas(this.DeliveryArea);
            item.RedeliveryArea = CardConversions.ToObservableAreas(this.RedeliveryArea);
            item.LayDay = this.LayDay;
            item.CancelDay = this.CancelDay;
            item.DurationMin = this.DurationMin;
            item.DurationMax = this.DurationMax;
        }
    }

    /// <summary>
    /// Same wrapper shape as the tonnage save request.
    /// </summary>
    class MmaTcSaveRequestObj
    {
        public MmaTcEditObj Card { get; set; }
    }
    
    /// <summary>
    /// One speed profile with ballast and laden speeds plus main and sub consumption groups. Its
    /// Name is copied back onto the speed on apply.
    /// </summary>
    class MmaSpeedConsumptionObj
    {
        public string Name { get; set; }
        public double Ballast { get; set; }
        public double Laden { get; set; }
        public MmaConsumptionGroupObj Main { get; set; }
        public MmaConsumptionGroupObj Sub { get; set; }

        /// <summary>
        /// Pairs one speed entry with its consumption data. Main comes from the NormalMain/EcaMain
        /// pair and Sub from the NormalSub/EcaSub pair, and ApplyTo writes back through the same
        /// pairing.
        /// </summary>
        public static MmaSpeedConsumptionObj From(VesselDataSpeed speed, VesselDataConsumptionData consumption)
        {
            return new MmaSpeedConsumptionObj
            {
                Name = speed.Name,
                Ballast = speed.Ballast,
                Laden = speed.Laden,
                Main = MmaConsumptionGroupObj.From(consumption.NormalMain, consumption.EcaMain),
                Sub = MmaConsumptionGroupObj.From(consumption.NormalSub, consumption.EcaSub),
            };
        }

        /// <summary>
        /// Speed values are copied directly. Main and Sub must both be present, or the call throws
        /// NullReferenceException after Name, Ballast and Laden have already been overwritten.
        /// </summary>
        public void ApplyTo(VesselDataSpeed speed, VesselDataConsumptionData consumption)
        {
            speed.Name = Name;
            speed.Ballast = Ballast;
            speed.Laden = Laden;
            Main.ApplyTo(consumption.NormalMain, consumption.EcaMain);
            Sub.ApplyTo(consumption.NormalSub, consumption.EcaSub);
        }
    }

    /// <summary>
    /// Holds the normal and ECA consumption lists for one engine group. Each list stays an
    /// independent copy of the source items.
    /// </summary>
    class MmaConsumptionGroupObj
    {
        public List<MmaConsumptionItemObj> Normal { get; set; }
            = new List<MmaConsumptionItemObj>();
        public List<MmaConsumptionItemObj> Eca { get; set; }
            = new List<MmaConsumptionItemObj>();

        /// <summary>
        /// ToList takes a snapshot, so later changes to the source collections do not reach the
        /// payload.
        /// </summary>
        public static MmaConsumptionGroupObj From(VesselDataConsumption normal, VesselDataConsumption eca)
        {
            return new MmaConsumptionGroupObj
            {
                Normal = normal.Items.Select(MmaConsumptionItemObj.From).ToList(),
                Eca = eca.Items.Select(MmaConsumptionItemObj.From).ToList(),
            };
        }

        /// <summary>
        /// Both consumption lists are replaced wholesale. Every existing item instance in
        /// normal.Items and eca.Items is discarded, and a new one is created for each incoming
        /// entry. An empty list leaves an empty collection, not the previous contents.
        /// </summary>
        public void ApplyTo(VesselDataConsumption normal, VesselDataConsumption eca)
        {
            normal.Items = ConvertConsumptionItems(this.Normal);
            eca.Items = ConvertConsumptionItems(this.Eca);
        }

        /// <summary>
        /// Builds fresh VesselDataConsumptionItem objects, so no reference to the payload objects
        /// is kept. A null list throws here.
        /// </summary>
        static System.Collections.ObjectModel.ObservableCollection<VesselDataConsumptionItem> ConvertConsumptionItems(List<MmaConsumptionItemObj> items)
        {
            return new System.Collections.ObjectModel.ObservableCollection<VesselDataConsumptionItem>(
                items.Select(x => x.ToConsumptionItem()));
        }
    }

    /// <summary>
    /// Per-bunker consumption figures, copied field by field in both directions with no rounding or
    /// unit change.
    /// </summary>
    class MmaConsumptionItemObj
    {
        public string BunkerName { get; set; }
        public double Ballast { get; set; }
        public double Laden { get; set; }
        public double Sea { get; set; }
        public double Idle { get; set; }
        public double Work { get; set; }

        public static MmaConsumptionItemObj From(VesselDataConsumptionItem item)
        {
            return new MmaConsumptionItemObj
            {
                BunkerName = item.BunkerName,
                Ballast = item.Ballast,
                Laden = item.Laden,
                Sea = item.Sea,
                Idle = item.Idle,
                Work = item.Work,
            };
        }

        /// <summary>
        /// Returns a new instance on every call, so repeated ApplyTo calls never share item
        /// objects.
        /// </summary>
        public VesselDataConsumptionItem ToConsumptionItem()
        {
            return new VesselDataConsumptionItem
            {
                BunkerName = this.BunkerName,
                Ballast = this.Ballast,
                Laden = this.Laden,
                Sea = this.Sea,
                Idle = this.Idle,
                Work = this.Work,
            };
        }
    }
    
    /// <summary>
    /// Free text for a card: the details text and the user memo, carried together.
    /// </summary>
    class MmaCardContentObj
    {
        public string Details { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>
    /// Payload: MmaTonnageSearchRequestObj
    /// </summary>
    class MmaTonnageSearchRequestObj : MmaSearchRequestObj
    {
        /// <summary>
        /// Inherits the paging, flag and ordering fields from MmaSearchRequestObj and adds the
        /// tonnage filter.
        /// </summary>
        public MmaTonnageFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaTonnageRankingSearchRequestObj
    /// </summary>
    class MmaTonnageRankingSearchRequestObj : MmaSearchRequestObj
    {
        /// <summary>
        /// Inherits the paging, flag and ordering fields and adds the tonnage ranking filter.
        /// </summary>
        public MmaTonnageRankingFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaCargoSearchRequestObj
    /// </summary>
    class MmaCargoSearchRequestObj : MmaSearchRequestObj
    {
        /// <summary>
        /// Inherits the paging, flag and ordering fields and adds the cargo filter.
        /// </summary>
        public MmaCargoFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaTcSearchRequestObj
    /// </summary>
    class MmaTcSearchRequestObj : MmaSearchRequestObj
    {
        /// <summary>
        /// Inherits the paging, flag and ordering fields and adds the TC filter.
        /// </summary>
        public MmaTcFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaSaveTonnageFilterRequestObj
    /// </summary>
    class MmaSaveTonnageFilterRequestObj
    {
        public string Name { get; set; }
        public MmaTonnageFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaSaveTonnageRankingFilterRequestObj
    /// </summary>
    class MmaSaveTonnageRankingFilterRequestObj
    {
        public string Name { get; set; }
        public MmaTonnageRankingFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaSaveCargoFilterRequestObj
    /// </summary>
    class MmaSaveCargoFilterRequestObj
    {
        public string Name { get; set; }
        public MmaCargoFilterObj Filter { get; set; }
        /// <summary>
        /// These two flags let one cargo filter request be saved as a cargo filter, as a TC filter,
        /// or as both.
        /// </summary>
        public bool SaveAsCargo { get; set; }
        public bool SaveAsTc { get; set; }
    }

    /// <summary>
    /// Payload: MmaSaveTcFilterRequestObj
    /// </summary>
    class MmaSaveTcFilterRequestObj
    {
        public string Name { get; set; }
        public MmaTcFilterObj Filter { get; set; }
    }

    /// <summary>
    /// Payload: MmaCreatedFilterObj
    /// </summary>
    class MmaCreatedFilterObj
    {
        /// <summary>
        /// Each id is nullable, so the screen should read only the ids that were set.
        /// </summary>
        public int? CargoFilterId { get; set; }
        public int? TcFilterId { get; set; }
    }
}
