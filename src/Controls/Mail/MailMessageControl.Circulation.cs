using LanvaNo.ViewModel;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The names under which the circulation's member list shows a member's mail.</summary>
    public partial class MailMessageControl
    {
        private MessageBaseVM currentMessageVM;

        /// <summary>The message shown; setting it shows it.</summary>
        public MessageBaseVM CurrentMessageVM
        {
            get => currentMessageVM;
            set
            {
                currentMessageVM = value;
                Refresh(value, false, RefreshDataMenuMode.Basic);
            }
        }

        /// <summary>The message view is loaded with its browser.</summary>
        public bool IsFullLoaded => messageBrowser.IsLoaded;

        public void RefreshData() => Reload();
    }
}
