namespace LanvaNo.ViewModel.Project
{
    /// <summary>A project mail's ids as the message view sends them to the back-end.</summary>
    public partial class ProjectMessageVM
    {
        public string PK => Model.ProjectMessageId;

        public string ProjectId => ProjectItemVM.Item.ProjectFolderId;

        public string ItemId => ProjectItemVM.Item.ProjectItemId;

        public override bool Flagged => Starred;

        public override System.Threading.Tasks.Task SetFlaggedAsync(bool flagged) => SetStarredAsync(flagged);
    }
}
