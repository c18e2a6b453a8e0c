namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// Why a tonnage card cannot be ranked against a cargo voyage: a value the ranking needs is
    /// missing, or the vessel cannot make the voyage.
    /// </summary>
    public enum RankingBlockReason
    {
        NoOpenArea,
        NoOpenDate,
        NoDwt,
        NoSpeedAndConsumption,
        InsufficientDwt,
        CannotMeetLaycan,
    }
}
