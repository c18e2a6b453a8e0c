using LanvaNo.Types.Circulation;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>A member of a circulation, a row of the member tabs.</summary>
    public partial class CirculationMemberVM : ViewModelBase
    {
        private readonly CirculationItemVM circulation;

        public CirculationMemberVM(CirculationMember member, CirculationItemVM circulation)
        {
            Member = member;
            this.circulation = circulation;
        }

        public CirculationMember Member { get; }

        public string UserMail => Member.Email;

        public string Name => Member.Name;

        /// <summary>A mail went out to the member; the member keeps his place in the order.</summary>
        public bool IsApproved => Member.IsApproved;

        /// <summary>Members are kept in the store as soon as they are added.</summary>
        public bool IsSaved => true;

        internal void Refresh() => RaisePropertyChanged(nameof(IsApproved));
    }
}
