namespace LanvaNo.Types.Vessel
{
    /// <summary>
    /// A folder of the vessel list's folder tree; a folder without a parent stands at the root.
    /// </summary>
    public class VesselFolder
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int? ParentId { get; set; }
    }
}
