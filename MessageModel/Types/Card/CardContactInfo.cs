namespace LanvaNo.Types.Card
{
    /// <summary>
    /// The sender of a card's mail and how to reach them.
    /// </summary>
    public class CardContactInfo
    {
        public string From { get; set; }

        public string Mail { get; set; }

        public string Phone { get; set; }

        public string Mobile { get; set; }
    }
}
