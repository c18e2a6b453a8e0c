/*
 * Picks the icon for each row of the mail account tree: account rows get an avatar that loads
 * asynchronously, folder rows get an SVG chosen by folder kind, and other rows get none. While an
 * avatar is still loading, a placeholder is returned and one background wait per account is
 * started. When that wait finishes, it switches to the row's dispatcher, clears the pending mark
 * and raises ImageLoaded so listeners can run selection again.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.Converters.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace LanvaNo.Controls.Mail
{
    public class MailAccountTreeNodeImageSelector : TreeListNodeImageSelector
    {
        /// <summary>
        /// Holds the Sid of each account whose refresh is already scheduled; removal is marshalled
        /// through the dispatcher rather than done on whatever thread the await resumes on.
        /// </summary>
        private readonly HashSet<string> pendingAccounts = new HashSet<string>();

        public event EventHandler ImageLoaded;

        public override ImageSource Select(TreeListRowData rowData)
        {
            var account = rowData.Row as MailAccountVM;
            if (account != null)
            {
                var mailAccount = account.MailAccount;

                // 계정 아바타 이미지 로드
                var check = AvatarImage.GetAccountAvatarAsync(mailAccount);

                // 로드가 완료되었다면
                if (check.IsCompleted)
                {
                    // The task has already completed, so reading its result here does not block.
                    return check.GetAwaiter().GetResult().GetImageSource();
                }
                else
                {
                    var sid = mailAccount.Sid;
                    // Repeated Select calls for the same account while its avatar loads schedule
                    // only one refresh, because the Sid is added before the wait starts.
                    if (!pendingAccounts.Contains(sid))
                    {
                        pendingAccounts.Add(sid);
                        // The returned task is not awaited, so Select returns the placeholder at
                        // once.
                        RefreshWhenLoaded(sid, check, rowData.Dispatcher);
                    }
                    return AvatarImage.Placeholder.GetImageSource();
                }
            }

            if (rowData.Row is MailFolderVM folderVM)
            {
                return GetFolderImageSource(folderVM);
            }

            // Rows that are neither accounts nor folders get no image.
            return null;
        }

        /// <summary>
        /// 이미지 로드 완료 시 상태 갱신
        /// </summary>
        private async Task RefreshWhenLoaded(string sid, Task<AvatarImage> task, System.Windows.Threading.Dispatcher dispatcher)
        {
            // ConfigureAwait(false) lets the continuation run on any thread, which is why the
            // state change below goes through the dispatcher.
            await task.ConfigureAwait(false);

            // 완료 후 리프레시 + 플래그 제거
            dispatcher.Invoke(() =>
            {
                pendingAccounts.Remove(sid);
                ImageLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// 폴더 유형별 아이콘
        /// </summary>
        private ImageSource GetFolderImageSource(MailFolderVM folderVM)
        {

            // Root folders get the root icon whatever their folder type.
            if (folderVM.IsRootFolder)
            {
                return ImageHelper.ImageFromSvgFileName("Rootfolder.svg");
            }

            var Itype = folderVM.FolderType;
            switch (Itype)
            {
                case MailFolderType.Default:
                    return ImageHelper.ImageFromSvgFileName("BasicFolder.svg");
                case MailFolderType.InOut:
                    return ImageHelper.ImageFromSvgFileName("Inbox.svg");
                case MailFolderType.Tasks:
                    return ImageHelper.ImageFromSvgFileName("Task.svg");
                case MailFolderType.Inbox:
                    return ImageHelper.ImageFromSvgFileName("Inboxfolder.svg");
                case MailFolderType.EventsFolder:
                    return ImageHelper.ImageFromSvgFileName("ScheduleOutbox.svg");
                case MailFolderType.AllQueryFolder:
                    return ImageHelper.ImageFromSvgFileName("Project.svg");
                case MailFolderType.InFolderFilter:
                    return ImageHelper.ImageFromSvgFileName("AssignedInbox.svg");
                case MailFolderType.OutboxFolder:
                    return ImageHelper.ImageFromSvgFileName("AssignedMail.svg");
                case MailFolderType.JournalFolder:
                    return ImageHelper.ImageFromSvgFileName("JournalFile.svg");
                case MailFolderType.NotesFolder:
                    return ImageHelper.ImageFromSvgFileName("NoteFolder.svg");
                // Unlisted folder types share the basic folder icon with Default.
                default:
                    return ImageHelper.ImageFromSvgFileName("BasicFolder.svg");
            }
        }
    }
}
