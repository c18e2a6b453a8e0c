namespace LanvaNo.Controls.Mail
{
    /// <summary>The names under which the circulation's member list shows a member's mail.</summary>
    public partial class MailMessageControl
    {
        /// <summary>The message view is loaded with its browser.</summary>
        public bool IsFullLoaded => messageBrowser.IsLoaded;

        public void RefreshData() => Reload();
    }
}
