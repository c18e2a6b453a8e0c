namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The mail analysis operation page: how long cards and their history are kept (months), how
    /// tonnage mails are threaded, and how much of the computer
    /// (per cent) the analysis may take.
    /// </summary>
    public class AnalysisOption
    {
        public int CardSavingPeriod { get; set; } = 12;
        public int TonnageHistorySavingPeriod { get; set; } = 12;
        public Mma.TonnageThreadCriteria TonnageThreadCriteria { get; set; }
        public int MinPerformance { get; set; }
        public int MaxPerformance { get; set; } = 100;
        public int CpuPerformance { get; set; } = 50;
    }

    /// <summary>
    /// The matching page: how far a card's DWT or quantity (1 to 12 thousand tonnes) and its dates
    /// (1 to 13 days) may stray from another's, the ranges that the matching window starts from.
    /// </summary>
    public class MatchingOption
    {
        public int DwtOrQuantityRange { get; set; } = 3;
        public int DateRange { get; set; } = 3;
    }

    /// <summary>The mail analysis account page: the mail accounts whose mails are analysed.</summary>
    public class MmaAccountOption
    {
        public System.Collections.Generic.List<string> AnalyzedAccounts { get; set; } = new System.Collections.Generic.List<string>();
    }
}
