namespace LanvaNo.Types.Circulation
{
    /// <summary>
    /// A folder of the circulation tree. The base folder (parentId null) is the tree's root; the
    /// user's folders stand under it.
    /// </summary>
    public class CirculationFolder
    {
        public int id { get; set; }

        public string name { get; set; }

        public int? parentId { get; set; }
    }
}
