namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// Why a tonnage card cannot be ranked against a cargo voyage: a value the ranking needs is
    /// missing, or the vessel cannot make the voyage; or why the voyage ranks no card (its
    /// loading port's position or its laycan missing).
    /// </summary>
    public enum RankingBlockReason
    {
        NoOpenArea,
        NoOpenDate,
        NoDwt,
        NoSpeedAndConsumption,
        InsufficientDwt,
        CannotMeetLaycan,
        NoLoadingPort,
        NoLaycan,
    }
}
