namespace LanvaNo.Types
{
    /// <summary>
    /// The unit a quantity is given in: volume (metric or imperial), a volume ratio, API gravity,
    /// temperature, percent or pressure; None when no unit is set.
    /// </summary>
    public enum UnitType
    {
        None,
        Metric,
        Imperial,
        MeterRation,
        FeetRatio,
        API,
        Temperature,
        Percent,
        Pressure
    }
}
