using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The view's members that the mail tab's list host calls.</summary>
    public partial class MailItemViewControl
    {
        /// <summary>The message shown (null: none, the logo screen).</summary>
        public MailMessageVM MailMessageVM
        {
            get => DataContext as MailMessageVM;
            set => Show(value);
        }

        public bool IsDataContextNull => DataContext == null;

        /// <summary>Shows the message again.</summary>
        public void Refresh() => Reload();
    }
}
