using LanvaNo.Types;

namespace LanvaNo.ViewModel
{
    public partial class OptionAccountViewItem
    {
        /// <summary>An account is migrated or compacted only while it reaches its servers.</summary>
        public bool IsEditable(NodeStatus state) => state == NodeStatus.None;
    }
}
