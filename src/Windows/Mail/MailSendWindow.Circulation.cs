using System;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.LiteDB;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Circulation;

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
            if (circulation.ParentFolderId is not int folderId)
            {
                await viewModel.SendMailAsync();
                return;
            }
            var folderVM = CirculationFolder(folderId);
            var recipients = Recipients().Select(a => new Contact { Pid = a.Email, Name = a.DisplayName });
            await folderVM.SendNewCirculationAsync(viewModel.SenderAccount.MailAccount.EmailAddress, viewModel.Subject, viewModel.BuildMessage().HtmlBody, viewModel.Attachments.ToList(), recipients);
            // The circulation's drafts went out with it: the one in the account's Drafts and the folder's.
            await viewModel.DeleteDraftAsync();
            var sentDraft = folderVM.DraftMessageMgr.Messages.FirstOrDefault(d => d.Draft.Id == circulationDraft?.Id);
            if (sentDraft != null)
                await sentDraft.MoveToForeverDelete();
            else if (circulationDraft != null)
                MessageLauncher.ViewModelFactory.GetInstance().CirculationVM.Manager.DeleteDraft(circulationDraft.Id);
            viewModel.IsModified = false;
        }

        private CirculationDraftMessage circulationDraft;

        /// <summary>The window writes the circulation draft of that folder: it is kept there again and sent as its circulation.</summary>
        public MailSendWindow ForCirculationDraft(CirculationDraftMessage draft)
        {
            viewModel.CirculationObject.ParentFolderId = draft.FolderId;
            circulationDraft = draft;
            return this;
        }

        /// <summary>A mail written under a circulation folder is kept as that folder's draft too, in its draft list.</summary>
        private async Task KeepCirculationDraftAsync()
        {
            if (viewModel.CirculationObject.ParentFolderId is not int folderId)
                return;
            circulationDraft ??= new CirculationDraftMessage();
            circulationDraft.From = viewModel.SenderAccount?.MailAccount.EmailAddress;
            circulationDraft.To = Recipients().Select(a => a.Email).ToList();
            circulationDraft.Subject = viewModel.Subject;
            circulationDraft.Body = viewModel.BuildMessage().HtmlBody;
            circulationDraft.Attachments = viewModel.Attachments.ToList();
            circulationDraft.DraftUid = viewModel.DraftSid;
            await CirculationFolder(folderId).KeepDraftAsync(circulationDraft);
        }

        private System.Collections.Generic.IEnumerable<MailAddress> Recipients() => viewModel.MailTo.Concat(viewModel.MailCc).Concat(viewModel.BccList);

        private static CirculationFolderVM CirculationFolder(int folderId)
            => MessageLauncher.ViewModelFactory.GetInstance().CirculationVM.TreeViewItemsSource.FirstOrDefault(f => f.Id == folderId)
                ?? throw new InvalidOperationException("The circulation folder is gone.");
    }
}
