namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A size bound for DWT or quantity, as a named preset or a filter's range; a null bound leaves
    /// that side open.
    /// </summary>
    public class DwtItem
    {
        public int? Id { get; set; }

        public DwtType Type { get; set; }

        public string Name { get; set; }

        public int? Minimum { get; set; }

        public int? Maximum { get; set; }

        public void SetDwtType(DwtType type)
        {
            Type = type;
        }

        public void SetDwtMin(int? minimum)
        {
            Minimum = minimum;
        }

        public void SetDwtMax(int? maximum)
        {
            Maximum = maximum;
        }
    }
}
