using LanvaNo.ViewModel.Mail.MailTask;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The compose view model's send as a task of the background task manager.</summary>
    public partial class MailSendVM
    {
        public bool IsSuccessful { get; set; }

        public bool IsCanceled { get; set; }

        public MailSendTaskVM GetBackgroundTask() => new MailSendTaskVM(this);
    }
}
