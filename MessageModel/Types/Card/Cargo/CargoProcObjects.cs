namespace LanvaNo.Types.Card.Cargo
{
    // The card database's cargo procedures (JaldevoDb), in the TC filters' form: each …ProcObj
    // carries the parameters, each …Obj the answer.

    public class CallCargoInsertFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public string FILTER { get; set; }
    }

    public class CallCargoUpdateFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public string FILTER { get; set; }
    }

    public class CallCargoUpdateFilterNmProcObj
    {
        public int? UID_FLT { get; set; }
        public string NM_FILTER { get; set; }
    }

    public class CallCargoGetFilterProcObj
    {
        public int? UID_FLT { get; set; }
    }

    public class CallCargoDeleteFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
    }

    public class CallCargoMoveFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public int? UID_FLT_PRT { get; set; }
    }

    /// <summary>The cargo cards that the filter admits (all, without one) are no longer new.</summary>
    public class CallClearCargoNewCardProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
    }

    /// <summary>A cargo filter procedure's answer: the filter.</summary>
    public class CallCargoFilterObj
    {
        public CargoFilter Res { get; set; }
    }

    /// <summary>A cargo card search: its filter, words, starred and memo flags and page (OPTION, as JSON).</summary>
    public class CallSearchCargoProcObj
    {
        public string OPTION { get; set; }
    }
}
