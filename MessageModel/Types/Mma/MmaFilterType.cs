namespace LanvaNo.Types.Mma
{
    /// <summary>A filter of the mail analysis: the card filters' kinds and the notices' filters.</summary>
    public enum MmaFilterType
    {
        TonnageRanking,
        Tonnage,
        Cargo,
        Tc,
        All,
        AllUndone,
        ReminderTimeIsUp,
        PendingRequest,
    }
}
