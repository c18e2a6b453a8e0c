namespace LanvaNo.Types.Option
{
    /// <summary>
    /// How a list and its viewer share a screen: the list alone (OFF or Single) or both, split
    /// horizontally or vertically.
    /// </summary>
    public enum LayoutOption
    {
        OFF,
        Single,
        Split_Horizontal,
        Split_Vertical
    }
}
