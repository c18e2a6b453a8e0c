/*
 * Parameter and answer shapes for the card database's procedures on TC cards, TC and tonnage
 * filters, and filter reads. Each ProcObj holds a procedure's parameters under the database's own
 * names, and each Obj receives the answer as Res (one value), TableGr (typed rows) or TableAdp (a
 * table adapter). Empty classes stand for procedures that take no parameters or return nothing to
 * read. Filters travel as text in FILTER, and TcSearchOption and MmaTonnageFilter each have a
 * Serialize that makes JSON text of themselves.
 */
using LanvaNo.Card.Records.Tc;
using LanvaNo.Mma.Records.Tc;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LanvaNo.Types.Card.Tc
{
    // The card database's TC procedures (JaldevoDb): each …ProcObj carries the parameters, each
    // …Obj the answer.

    public class CallTcInsertFilterProcObj
    {
        public string UID_PERSON { get; set; }
        /// <summary>
        /// The filter goes in as one string rather than an object; the answer hands it back typed,
        /// as a TcFilter in Res.
        /// </summary>
        public string FILTER { get; set; }
    }

    public class CallTcInsertFilterObj
    {
        public TcFilter Res { get; set; }
    }

    public class CallTcUpdateFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public string FILTER { get; set; }
    }

    public class CallTcUpdateFilterObj
    {
        public TcFilter Res { get; set; }
    }

    public class CallTcUpdateFilterNmProcObj
    {
        public int? UID_FLT { get; set; }
        /// <summary>
        /// A rename sends only the id and the new name, with no FILTER text, so the filter's
        /// conditions are not passed here.
        /// </summary>
        public string NM_FILTER { get; set; }
    }

    public class CallTcUpdateFilterNmObj
    {
        public TcFilter Res { get; set; }
    }

    public class CallTcDeleteFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
    }

    public class CallTcDeleteFilterObj
    {
        /// <summary>
        /// Created at construction, so the adapter is never null even when the procedure fills
        /// nothing.
        /// </summary>
        public ProcTableAdapter TableAdp { get; set; } = new ProcTableAdapter();
    }

    public class CallTcMoveFilterProcObj
    {
        public int? UID_FLT { get; set; }
        /// <summary>
        /// Nullable like the tonnage filter's ParentId, where null marks a filter at the root of
        /// the tree.
        /// </summary>
        public int? UID_FLT_PRT { get; set; }
    }

    public class CallTcMoveFilterObj
    {
    }

    public class CallSetUseFilterAlarmProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
        public bool FG_USE_ALARM { get; set; }
    }

    public class CallSetUseFilterAlarmObj
    {
        /// <summary>
        /// A flag, not the filter: the caller sees only whether the alarm setting was stored.
        /// </summary>
        public bool Res { get; set; }
    }

    public class CallGetMmaNodesProcObj
    {
        /// <summary>
        /// A plain string that names the table whose nodes are read; it is passed on unchecked.
        /// </summary>
        public string TABLE { get; set; }
    }

    public class CallGetMmaNodesObj
    {
        public ProcTables<MmaNodeRow> TableGr { get; set; } = new ProcTables<MmaNodeRow>();
    }

    public class CallTcClearIntakeNewCardProcObj
    {
        public string UID_PERSON { get; set; }
    }

    public class CallTcClearIntakeNewCardObj
    {
    }

    public class CallSearchTcProcObj
    {
        public string OPTION { get; set; }
    }

    public class CallSearchTcObj
    {
        public ProcTables<MmaTcRecordWithMail> TableGr { get; set; } = new ProcTables<MmaTcRecordWithMail>();
    }

    public class CallGetTcCardItemProcObj
    {
        /// <summary>
        /// Item and details look a card up by UID_TC, while read, starred, memo and delete use
        /// UID_TCC, a different id.
        /// </summary>
        public int? UID_TC { get; set; }
    }

    public class CallGetTcCardItemObj
    {
        public MmaTcRecordWithMail Res { get; set; }
    }

    public class CallGetTcCardDetailsProcObj
    {
        public int? UID_TC { get; set; }
    }

    public class CallGetTcCardDetailsObj
    {
        public MmaTcRecordWithMail Res { get; set; }
    }

    public class CallSetTcCardReadProcObj
    {
        public int? UID_TCC { get; set; }
        public string UID_PERSON { get; set; }
    }

    public class CallSetTcCardReadObj
    {
    }

    public class CallSetTcCardStarredProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_TCC { get; set; }
    }

    public class CallSetTcCardStarredObj
    {
    }

    /// <summary>A TC card search: paging, keyword, grouping, sorts and the filter it runs under.</summary>
    public class TcSearchOption
    {
        /// <summary>
        /// Top and Skip page the results; for example, Top 50 with Skip 100 gives the third page of
        /// 50.
        /// </summary>
        public int Top { get; set; }
        public int Skip { get; set; }
        public string Keyword { get; set; }
        public string ProjectGrp { get; set; }
        public string Pjso { get; set; }
        public string Group { get; set; }
        public string Sorts { get; set; }
        /// <summary>
        /// The filter is nested as an object, so serializing the option carries the filter's
        /// conditions inside the option's JSON.
        /// </summary>
        public TcFilter Filter { get; set; }

        /// <summary>
        /// Newtonsoft's default settings apply: properties keep their declared names, and null
        /// values are written out.
        /// </summary>
        public static string Serialize(TcSearchOption option) => JsonConvert.SerializeObject(option);
    }
}

namespace LanvaNo.Types.Card.Tc
{
    public class CallSetTcCardMemoProcObj
    {
        public int? UID_TCC { get; set; }
        public string MEMO { get; set; }
    }

    public class CallSetTcCardsDeletedProcObj
    {
        /// <summary>
        /// Starts as an empty list rather than null, so a call with no ids added still sends a
        /// list.
        /// </summary>
        public List<int> UID_TCCS { get; set; } = new List<int>();
        /// <summary>
        /// One procedure both marks the cards deleted and takes the mark away, chosen by this flag.
        /// </summary>
        public bool FG_DELETED { get; set; }
    }

    public class CallDeleteTcCardsProcObj
    {
        public List<int> UID_TCCS { get; set; } = new List<int>();
    }

    public class CallDeleteTcCardsFromFilterProcObj
    {
        public int? UID_FLT { get; set; }
    }

    /// <summary>How many cards a delete took away.</summary>
    public class CallDeleteCardsObj
    {
        /// <summary>
        /// A count, so 0 means the delete matched no card.
        /// </summary>
        public int Res { get; set; }
    }
}

namespace LanvaNo.Types.Mma
{
    // The card database's tonnage filter procedures (JaldevoDb), in the TC filters' form.

    public class CallTonnageInsertFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public string FILTER { get; set; }
    }

    public class CallTonnageUpdateFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public string FILTER { get; set; }
    }

    public class CallTonnageUpdateFilterNmProcObj
    {
        public int? UID_FLT { get; set; }
        public string NM_FILTER { get; set; }
    }

    public class CallTonnageGetFilterProcObj
    {
        public int? UID_FLT { get; set; }
    }

    public class CallTonnageDeleteFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
    }

    public class CallTonnageMoveFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public int? UID_FLT_PRT { get; set; }
    }

    public class CallTonnageClearIntakeNewCardProcObj
    {
        public string UID_PERSON { get; set; }
    }

    /// <summary>A tonnage filter procedure's answer: the filter.</summary>
    public class CallTonnageFilterObj
    {
        /// <summary>
        /// Res and TableAdp sit side by side, so a caller reads whichever one the procedure fills.
        /// </summary>
        public MmaTonnageFilter Res { get; set; }

        public ProcTableAdapter TableAdp { get; set; } = new ProcTableAdapter();
    }
}

namespace LanvaNo.Types.Mma
{
    // The procedures that read the user's filters, by kind: Call{Tc|Tonnage|TonnageRanking}GetFilter(s).

    public class CallTcGetFilterProcObj
    {
        public int? UID_FLT { get; set; }
    }

    public class CallTcGetFiltersProcObj
    {
    }

    public class CallTonnageGetFiltersProcObj
    {
    }

    public class CallTonnageRankingGetFilterProcObj
    {
        public int? UID_FLT { get; set; }
    }

    /// <summary>A filter procedure's answer: the filter, or the filters, of the kind.</summary>
    public class CallFilterObj<TFilter>
    {
        /// <summary>
        /// TFilter can be a single filter for a GetFilter call or a collection type for GetFilters.
        /// </summary>
        public TFilter Res { get; set; }
    }
}
