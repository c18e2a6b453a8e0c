namespace LanvaNo.Types.Mma
{
    // The card database's procedures that mark a tonnage or cargo card (JaldevoDb), in the TC
    // cards' form (TcProcObjects.cs).

    public class CallSetTonnageCardReadProcObj
    {
        public int? UID_TNC { get; set; }
        public string UID_PERSON { get; set; }
    }

    public class CallSetTonnageCardStarredProcObj
    {
        public string UID_PERSON { get; set; }
        public int? UID_TNC { get; set; }
    }

    public class CallSetTonnageCardMemoProcObj
    {
        public int? UID_TNC { get; set; }
        public string MEMO { get; set; }
    }

    public class CallSetCargoCardStarredProcObj
    {
        public int? UID_CGC { get; set; }
        public bool FG_STARRED { get; set; }
    }
}
