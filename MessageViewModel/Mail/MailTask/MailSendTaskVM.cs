using LanvaNo.ViewModel.BackgroundTask;
using System;

namespace LanvaNo.ViewModel.Mail.MailTask
{
    /// <summary>Sending a composed mail as a background task; the compose view model tells how it ended.</summary>
    public class MailSendTaskVM : BackgroundTaskVM
    {
        public MailSendTaskVM(MailSendVM sendVM)
            : base(sendVM.Subject ?? string.Empty, async progress =>
            {
                try
                {
                    await sendVM.SendMailAsync();
                }
                catch (OperationCanceledException)
                {
                    sendVM.IsCanceled = true;
                    throw;
                }
                sendVM.IsSuccessful = true;
                return string.Empty;
            })
        {
        }
    }
}
