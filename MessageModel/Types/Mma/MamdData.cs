using System.Collections.Generic;

namespace LanvaNo.Model.Mma
{
    /// <summary>
    /// What the mail analysis hands to the estimator or the distance program: the vessel (IMO
    /// number, shipyard) and the matched cards, each with its type, id and the card's data.
    /// </summary>
    public class MamdData
    {
        public string ImoNo { get; set; }

        public int ShipyardKey { get; set; }

        public List<MamdCard> Cards { get; set; } = new List<MamdCard>();
    }

    public class MamdCard
    {
        public string CardType { get; set; }

        public int CardId { get; set; }

        public object Card { get; set; }
    }
}
