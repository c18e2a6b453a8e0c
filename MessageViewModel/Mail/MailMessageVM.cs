using LanvaNo.Types.Mail;
using System.Linq;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A message in one folder of an account's IMAP server, as its list shows it.
    /// </summary>
    public partial class MailMessageVM : MessageBaseVM
    {
        public MailMessageVM(MailMessageHeader header, MailFolderVM folder)
        {
            MailHeader = header;
            Folder = folder;
            foreach (var label in MailStore.Active.Labels.Where(label => header.Labels.Contains(label.Id)))
                Labels.Add(label);
        }

        public MailMessageHeader MailHeader { get; }

        public MailFolderVM Folder { get; }

        public string Sid => MailHeader.Sid;

        public string Subject => MailHeader.Subject;

        public string FromEmailAddress => MailHeader.From?.Email;

        public string AccountEmailAddress => Folder.Account.MailAccount.EmailAddress;
    }
}
