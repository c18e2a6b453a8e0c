/*
 * Parameter objects for JaldevoDb: each type's name minus its ProcObj suffix is the procedure that
 * gets called, so CallSetTonnageCardReadProcObj posts as CallSetTonnageCardRead, and its
 * properties are sent as that procedure's parameters.
 */
namespace LanvaNo.Types.Mma
{
    // The card database's procedures that mark or delete a tonnage or cargo card (JaldevoDb), in
    // the TC cards' form (TcProcObjects.cs).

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

    public class CallDeleteTonnageCardsProcObj
    {
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add card ids without creating
        /// the list.
        /// </summary>
        public System.Collections.Generic.List<int> UID_TNCS { get; set; } = new System.Collections.Generic.List<int>();
    }

    public class CallSetCargoCardsDeletedProcObj
    {
        /// <summary>
        /// Also starts as an empty list, ready for cargo card ids to be added.
        /// </summary>
        public System.Collections.Generic.List<int> UID_CGCS { get; set; } = new System.Collections.Generic.List<int>();
        public bool FG_DELETED { get; set; }
    }

    public class CallSetCargoCardMemoProcObj
    {
        public int? UID_CGC { get; set; }
        public string MEMO { get; set; }
    }
}
