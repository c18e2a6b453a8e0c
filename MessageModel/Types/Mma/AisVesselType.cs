namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// The kinds of vessel that AIS reports tell apart (the ship-type groups of the AIS standard).
    /// </summary>
    public enum AisVesselType
    {
        WingInGround,
        Fishing,
        Towing,
        Dredging,
        Diving,
        Military,
        Sailing,
        PleasureCraft,
        HighSpeedCraft,
        Pilot,
        SearchAndRescue,
        Tug,
        PortTender,
        AntiPollution,
        LawEnforcement,
        Medical,
        Passenger,
        Cargo,
        Tanker,
        Other,
    }
}
