using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The message's members that the mail tab's jobs call.</summary>
    public partial class MailMessageVM
    {
        public MailAccountVM GetOwnerAccountVM() => Folder.Account;

        public IEnumerable<MailLabel> AllLabels => Labels;

        /// <summary>The sender's address.</summary>
        public string EmailAddress => FromEmailAddress;

        /// <summary>The task state that a label completes (8: done).</summary>
        public int AutoCompleteAsTaskStatus { get; set; }

        public MailMessageHeader MailMessageHeader => MailHeader;

        /// <summary>The attachments as the list shows them (by their names).</summary>
        public IEnumerable<MailAttachment> DirectAttachments => MailHeader.AttachmentNames.Select(name => new MailAttachment { Name = name });

        /// <summary>The importance as the list marks it (High, Low, Normal and the like).</summary>
        public string Priority => MailHeader.Priority;

        public Task AddMessageBody() => LoadMailBodyAsync();

        public MailController Controller { get; } = new MailController();

        public Task<MailAddress> GetSenderAddressAsync() => Task.FromResult(MailHeader.From);

        /// <summary>The read state as the list shows it, once the server has it (MailMessageDA.SetMessageRead).</summary>
        public bool HasRead
        {
            get => IsRead;
            set
            {
                if (MailHeader.Read != value)
                    Folder.UnreadCount = System.Math.Max(0, Folder.UnreadCount + (value ? -1 : 1));
                MailHeader.Read = value;
                RaisePropertyChanged(nameof(IsRead));
            }
        }
    }

    public static class MailMessageHeaderExtensions
    {
        public static string GetMessageUID(this MailMessageHeader header) => header.Sid;

        public static string GetEmailAddress(this MailAddress address) => address?.Email;
    }
}
