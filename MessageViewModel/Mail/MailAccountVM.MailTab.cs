using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account's members that the mail tab's moves call.</summary>
    public partial class MailAccountVM
    {
        public MailFolderVM GetSpamFolder() => GetFolder(MailFolderType.Junk);

        public bool IsInFolder(MailMessageVM message) => message.Folder?.Account == this;

        public IEnumerable<MailFolderVM> GetAllMailFolders() => Descendants();

        public MailFolderVM GetSpamFolderVM() => GetSpamFolder();

        public string Sid => MailAccount.Sid;

        public MailFolderVM CurrentFolder() => SelectedFolder;

        /// <summary>Moves or copies the messages (without their threads) into the folder.</summary>
        public Task MoveOrCopyMessages(List<MailMessageVM> items, bool copy, MailFolderVM explicitDstFolderVM) =>
            explicitDstFolderVM == null ? Task.CompletedTask
            : copy ? explicitDstFolderVM.CopyToFolder(null, items, false, false) : explicitDstFolderVM.MoveToFolder(null, items, false, false);

        /// <summary>The message's source, for the view source window.</summary>
        public static Task<string> CreateViewSource(ViewSourceParam param) => param.Message.GetSourceAsync();
    }

    /// <summary>The message whose source is asked for.</summary>
    public class ViewSourceParam
    {
        public ViewSourceParam(MailMessageVM message) => Message = message;

        public MailMessageVM Message { get; }
    }
}
