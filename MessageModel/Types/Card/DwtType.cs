namespace LanvaNo.Types.Card
{
    /// <summary>
    /// How a DWT item bounds a size: RANGE is a minimum and a maximum.
    /// </summary>
    public enum DwtType
    {
        RANGE,
    }
}
