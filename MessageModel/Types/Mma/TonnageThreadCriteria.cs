namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// What makes tonnage cards of mail analysis one thread: offers of the same vessel, or of the
    /// same vessel open in the same area or at the same date.
    /// </summary>
    public enum TonnageThreadCriteria
    {
        VesselName,
        VesselNameAndOpenArea,
        VesselNameAndOpenDate,
    }
}
