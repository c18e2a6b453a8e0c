/*
 * A flat row of the vessel list. From fills it by copying seven fields of a Jaldevo.Types.Vessel
 * into a new item.
 */
namespace LanvaNo.Types.Vessel
{
    /// <summary>
    /// A row of the vessel list.
    /// </summary>
    public class VesselItem
    {
        public int Id { get; set; }

        public string VesselName { get; set; }

        public string Imo { get; set; }

        public int? TypeId { get; set; }

        public double Dwt { get; set; }

        public int Built { get; set; }

        public int? FolderId { get; set; }

        /// <summary>
        /// A null vessel throws NullReferenceException. A field added to either type stays unset
        /// until it is copied here.
        /// </summary>
        public static VesselItem From(Jaldevo.Types.Vessel vessel) => new VesselItem
        {
            Id = vessel.Id,
            VesselName = vessel.VesselName,
            Imo = vessel.Imo,
            TypeId = vessel.TypeId,
            Dwt = vessel.Dwt,
            Built = vessel.Built,
            FolderId = vessel.FolderId,
        };
    }
}
