using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The folder's members that the mail tab's move, copy and thread lookups call.</summary>
    public partial class MailFolderVM
    {
        /// <summary>Moves the messages into this folder; with withThreadMails, the rest of each one's thread in its folder too.</summary>
        public async Task MoveToFolder(MailVM viewer, List<MailMessageVM> messages, bool showStatusMessage = true, bool withThreadMails = true)
        {
            foreach (var message in await WithThreadMailsAsync(messages, withThreadMails))
                if (message.Folder != this)
                    await message.MoveToAsync(this);
        }

        /// <summary>Copies the messages into this folder; with withThreadMails, the rest of each one's thread in its folder too.</summary>
        public async Task CopyToFolder(MailVM viewer, List<MailMessageVM> messages, bool showStatusMessage = true, bool withThreadMails = true)
        {
            foreach (var message in await WithThreadMailsAsync(messages, withThreadMails))
                await message.CopyToAsync(this);
        }

        public MailFolderType GetConnectedServiceFolderType() => FolderType;

        /// <summary>Marks the listed message with this UID read, as it is being shown.</summary>
        public Task SetSeenMessageInProcess(string messageUID)
        {
            var message = ThreadMessages.OfType<MailMessageVM>().FirstOrDefault(m => m.Sid == messageUID);
            return message == null || message.IsRead ? Task.CompletedTask : message.SetReadAsync(true);
        }

        /// <summary>The folder's messages that the filter lets through.</summary>
        public async Task<List<MailMessageVM>> GetBasicMailMessagesAsync(MailMessageFilter filter) =>
            (await GetMessagesAsync()).Where(filter.Matches).ToList();

        private static async Task<List<MailMessageVM>> WithThreadMailsAsync(List<MailMessageVM> messages, bool withThreadMails)
        {
            var all = new List<MailMessageVM>(messages);
            if (!withThreadMails)
                return all;
            foreach (var message in messages)
            {
                var thread = await MailService.Instance.GetThreadAsync(message.Folder.Account.MailAccount, message.Folder.FullName, message.Sid);
                // A thread mail that the folder's list shows is moved as that entry, so that the list loses it.
                all.AddRange(thread.Where(header => !all.Any(m => m.Folder == message.Folder && m.Sid == header.Sid))
                    .Select(header => message.Folder.ThreadMessages.OfType<MailMessageVM>().FirstOrDefault(m => m.Sid == header.Sid)
                        ?? new MailMessageVM(header, message.Folder)));
            }
            return all;
        }
    }

    /// <summary>What a folder's messages are narrowed to: a part of the subject and a recipient's address.</summary>
    public class MailMessageFilter
    {
        public string SubjectIncludes { get; set; }

        public string ToIncludes { get; set; }

        public bool Matches(MailMessageVM message) =>
            (string.IsNullOrEmpty(SubjectIncludes) || (message.Subject ?? "").Contains(SubjectIncludes, System.StringComparison.OrdinalIgnoreCase))
            && (string.IsNullOrEmpty(ToIncludes) || message.MailHeader.To.Any(to => string.Equals(to.Email, ToIncludes, System.StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Hands the mail view model on to the folder jobs that take a viewer.</summary>
    public static class MessageDataViewerFactory
    {
        public static MailVM CreateWithMail(MailVM mailVM) => mailVM;
    }
}
