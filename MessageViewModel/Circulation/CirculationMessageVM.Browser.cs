using System.Linq;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>Where a circulation stands for its drafter.</summary>
    public enum CirculationState
    {
        /// <summary>Some members have still to approve.</summary>
        Proceeding,

        /// <summary>Every member has approved.</summary>
        Completed,
    }

    public partial class CirculationMessageVM
    {
        /// <summary>The circulation's state as its drafter sees it: proceeding until every member approved.</summary>
        public CirculationState DrafterState => Circulation.Members.All(member => member.IsApproved) ? CirculationState.Completed : CirculationState.Proceeding;
    }
}
