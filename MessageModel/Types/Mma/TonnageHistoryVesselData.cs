namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// A vessel that tonnage cards have offered, as listed in the tonnage history.
    /// </summary>
    public class TonnageHistoryVesselData
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Dwt { get; set; }

        public int? Built { get; set; }
    }
}
