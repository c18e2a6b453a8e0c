using LanvaNo.ViewModel.Project;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>What the project windows ask of the mail view model.</summary>
    public partial class MailVM
    {
        /// <summary>
        /// Keeps the mails in the project (the copy window): the project keeps a copy of each, and a
        /// move (not copy) takes them out of their folder.
        /// </summary>
        public Task CopyMessageToProjectFolderAsync(ProjectItemVM target, IEnumerable<MailMessageVM> messages, bool copy, bool includeAttachments) =>
            MailMessageSaveHelper.MoveOrCopyToProject(null, target, messages, !copy, includeAttachments);
    }
}
