namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A search over the user's cards of one type: starred ones only or all, those under a label or
    /// all, one page of FetchCount cards, ordered by a field (Id, Sent, CargoName, LayDay…)
    /// ascending or descending.
    /// </summary>
    public class CardSearchOption
    {
        /// <summary>The label whose cards (with those of the labels under it) are searched; all cards for null or 0.</summary>
        public int? LabelId { get; set; }

        public bool Starred { get; set; }

        /// <summary>The page, counted from 1.</summary>
        public int PageNumber { get; set; }

        public int FetchCount { get; set; }

        public string OrderField { get; set; }

        /// <summary>"desc" for descending; anything else ascends.</summary>
        public string OrderDirection { get; set; }
    }
}
