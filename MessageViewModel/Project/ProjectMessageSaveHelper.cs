using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// Puts the mails of a project into another project (the new project window, the copy window):
    /// with their attachments the target reads the same copy of each, without them each gets its
    /// own id and its own copy without attachments; moving takes them out of the project they came from.
    /// </summary>
    public static class ProjectMessageSaveHelper
    {
        public static async Task MoveOrCopyToProject(ProjectVM projectVM, ProjectItemVM target, List<ProjectMessageVM> messages, bool move, bool includeAttachments)
        {
            var mails = new Dictionary<ProjectMail, MimeMessage>();
            foreach (var message in messages)
            {
                // A shared project's mail is read from the server first: the target may not read it there.
                await message.CopyAsync();
                var mail = new ProjectMail
                {
                    AccountId = message.Model.AccountId,
                    FolderName = message.Model.FolderName,
                    Uid = message.Model.Uid,
                    MessageId = message.Model.MessageId,
                    Subject = message.Model.Subject,
                    Sender = message.Model.Sender,
                    Date = message.Model.Date,
                };
                if (includeAttachments)
                    mail.ProjectMessageId = message.Model.ProjectMessageId;
                mails[mail] = includeAttachments ? null : await message.GetMessageAsync();
            }
            if (includeAttachments)
                await projectVM.AddMailsAsync(target, mails.Keys);
            else
                await MailMessageSaveHelper.AddWithCopiesAsync(target, mails, false);
            if (move)
            {
                foreach (var group in messages.Where(message => message.ProjectItemVM != target).GroupBy(message => message.ProjectItemVM))
                    await projectVM.RemoveMailsAsync(group.Key, group);
            }
        }
    }

    /// <summary>
    /// Puts mails of the mail tab into a project: each message becomes a <see cref="ProjectMail"/>
    /// that finds it again in its account, and the project keeps its own copy of it (with its
    /// attachments, or without them). A move then takes the mail out of its folder (to its
    /// account's Trash).
    /// </summary>
    public static class MailMessageSaveHelper
    {
        public static ProjectMail ToProjectMail(MailMessageVM message) => new ProjectMail
        {
            AccountId = message.Folder.Account.MailAccount.Sid,
            FolderName = message.Folder.FullName,
            Uid = uint.Parse(message.Sid),
            MessageId = message.Message?.MessageId,
            Subject = message.Subject,
            Sender = message.MailHeader.From?.Email,
            Date = message.ReceivedDate ?? default,
            Seen = message.IsRead,
            Starred = message.Flagged,
        };

        public static async Task MoveOrCopyToProject(object owner, ProjectItemVM target, IEnumerable<MailMessageVM> messages, bool move, bool includeAttachments)
        {
            var list = messages.ToList();
            var copies = new Dictionary<ProjectMail, MimeMessage>();
            foreach (var message in list)
            {
                var copy = await MailService.Instance.GetMessageAsync(message.Folder.Account.MailAccount, message.Folder.FullName, message.Sid);
                var mail = ToProjectMail(message);
                mail.MessageId = copy.MessageId;
                copies[mail] = copy;
            }
            await AddWithCopiesAsync(target, copies, includeAttachments);
            if (move)
                foreach (var message in list)
                    await message.DeleteAsync();
        }

        /// <summary>
        /// Adds the mails to the project with its own copy of each, without attachments unless
        /// they are included; the copy of a mail that the project holds already is dropped.
        /// </summary>
        internal static async Task AddWithCopiesAsync(ProjectItemVM target, Dictionary<ProjectMail, MimeMessage> copies, bool includeAttachments)
        {
            // The copies are written first: a shared project sends them on to the server as it adds them.
            var store = target.ProjectVM.Store;
            foreach (var (mail, copy) in copies)
            {
                if (!includeAttachments)
                    copy.Body = new BodyBuilder { HtmlBody = copy.HtmlBody, TextBody = copy.TextBody }.ToMessageBody();
                Directory.CreateDirectory(Path.GetDirectoryName(store.MailPath(mail)));
                await copy.WriteToAsync(store.MailPath(mail));
            }
            var added = await target.ProjectVM.AddMailsAsync(target, copies.Keys);
            foreach (var mail in copies.Keys.Where(mail => added.All(message => message.Model != mail)))
                File.Delete(store.MailPath(mail));
        }
    }
}
