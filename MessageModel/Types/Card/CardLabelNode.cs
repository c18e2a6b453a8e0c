using System.Collections.Generic;

namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A label of the user's cards of one type: a name in a tree of labels. The store keeps the
    /// labels flat, each with its parent's id; the label list hands them out as a tree.
    /// </summary>
    public class CardLabelNode
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>The label above; null at the top.</summary>
        public int? ParentId { get; set; }

        public List<CardLabelNode> Children { get; set; } = new List<CardLabelNode>();
    }
}
