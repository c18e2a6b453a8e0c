namespace LanvaNo.Types.Area
{
    /// <summary>
    /// The kind of an area: a sea region, a country, a port, or a region the user drew. It travels
    /// to the web pages by name.
    /// </summary>
    public enum AreaType
    {
        Region,
        Country,
        Port,
        UserRegion,
    }
}
