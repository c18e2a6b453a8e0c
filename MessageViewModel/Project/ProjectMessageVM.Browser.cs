namespace LanvaNo.ViewModel.Project
{
    /// <summary>A project mail's ids as the message view sends them to the back-end.</summary>
    public partial class ProjectMessageVM
    {
        public string PK => Model.ProjectMessageId;

        public string ProjectId => ProjectItemVM.Item.ProjectFolderId;

        public string ItemId => ProjectItemVM.Item.ProjectItemId;
    }
}
