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

        /// <summary>Whether the later mails of this mail's thread are kept in the project too (the message view's switch).</summary>
        public bool AutoReceiveThreadMail => Model.AutoReceiveThreadMail;

        public System.Threading.Tasks.Task SetAutoReceiveThreadMailAsync(bool autoReceive)
        {
            Model.AutoReceiveThreadMail = autoReceive;
            RaisePropertyChanged(nameof(AutoReceiveThreadMail));
            ProjectItemVM.ProjectVM.Store.Save();
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
