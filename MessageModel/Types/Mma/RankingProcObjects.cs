namespace LanvaNo.Types.Mma
{
    // The card database's ranking filter procedures (JaldevoDb), in the tonnage filters' form.

    public class CallTonnageRankingInsertFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public string FILTER { get; set; }
    }

    public class CallTonnageRankingUpdateFilterProcObj
    {
        public int? UID_FLT { get; set; }
        public string FILTER { get; set; }
    }

    public class CallTonnageRankingGetFiltersProcObj
    {
    }

    public class CallTonnageRankingDeleteFilterProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_FLT { get; set; }
    }
}
