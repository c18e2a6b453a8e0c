namespace LanvaNo.Types.Area
{
    /// <summary>
    /// One area that a card or filter names (a region, a country, a port…): its kind, its id
    /// within that kind, and its name.
    /// </summary>
    public class AreaItem
    {
        public AreaType Type { get; set; }

        public int? Id { get; set; }

        public string Name { get; set; }
    }
}
