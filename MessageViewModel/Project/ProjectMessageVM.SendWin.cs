namespace LanvaNo.ViewModel.Project
{
    public partial class ProjectMessageVM
    {
        /// <summary>The account the project's mail stands in (a reply goes out from it).</summary>
        public string OwnerUserId => Model.AccountId;
    }
}
