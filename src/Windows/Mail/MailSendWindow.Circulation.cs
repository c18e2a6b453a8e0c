using System;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Windows.Mail
{
    public partial class MailSendWindow
    {
        /// <summary>
        /// Sends the mail. A mail written under a circulation folder (the circulation tab's new
        /// circulation) goes out as a circulation of that folder: one mail to each recipient, kept
        /// there with each one's result.
        /// </summary>
        private async Task SendMailOrCirculationAsync()
        {
            var circulation = viewModel.CirculationObject;
            if (circulation.ParentFolderId is not int folderId || circulation.IsDraft)
            {
                await viewModel.SendMailAsync();
                return;
            }
            var folderVM = MessageLauncher.ViewModelFactory.GetInstance().CirculationVM.TreeViewItemsSource.FirstOrDefault(f => f.Id == folderId)
                ?? throw new InvalidOperationException("The circulation folder is gone.");
            var recipients = viewModel.MailTo.Concat(viewModel.MailCc).Concat(viewModel.BccList).Select(a => new Contact { Pid = a.Email, Name = a.DisplayName });
            await folderVM.SendNewCirculationAsync(viewModel.SenderAccount.MailAccount.EmailAddress, viewModel.Subject, viewModel.BuildMessage().HtmlBody, viewModel.Attachments.ToList(), recipients);
            viewModel.IsModified = false;
        }
    }
}
