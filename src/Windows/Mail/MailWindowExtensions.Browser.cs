using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>The message menu's jobs that the message view (MailMessageControl) calls and no piece holds.</summary>
    public static partial class MailWindowExtensions
    {
        /// <summary>Marks the message read or unread: on its server, or in its project.</summary>
        public static Task MarkAsReadAsync(MessageBaseVM messageVM, bool read) => messageVM switch
        {
            MailMessageVM mail => mail.SetReadAsync(read),
            ProjectMessageVM project => project.SetSeenAsync(read),
            _ => Task.CompletedTask,
        };

        /// <summary>Deletes an account's message: to its Trash, and from Trash for good.</summary>
        public static Task DeleteMessage(Window window, MessageBaseVM messageVM)
            => messageVM is MailMessageVM mail ? mail.DeleteAsync() : Task.CompletedTask;

        /// <summary>Shows the message as its server keeps it.</summary>
        public static async Task ViewSource(Window window, MessageBaseVM messageVM)
        {
            if (messageVM is MailMessageVM mail)
                new MailViewSourceWindow(await mail.GetSourceAsync(), messageVM, window).ShowDialog();
            else if (messageVM is ProjectMessageVM projectMail)
                new MailViewSourceWindow(await projectMail.GetSourceAsync(), messageVM, window).ShowDialog();
        }

        /// <summary>
        /// Opens a mail of a Drafts folder (or a circulation draft) in the send window to be edited
        /// again; any other message in its own window (OpenNewWindow).
        /// </summary>
        public static async Task DoModal_CreateSaveMailSend(this MessageBaseVM messageVM, Window window)
        {
            // The wait cursor stays set across the awaited window creation and the modal loop, and
            // is reset on any exit.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Only mails in the Draft folder open for editing. Other mail messages fall
                // through to the read-only view.
                if (messageVM is MailMessageVM mailVM && mailVM.Folder.FolderType == MailFolderType.Drafts)
                {
                    var sendWindow = await MailSendWindow.MakeMailSendWindowModelAsync(null, mailVM, window);
                    if (sendWindow.ShowDialog() == false)
                    {
                        return;
                    }
                }
                else if (messageVM is CirculationDraftMessageVM draftMVM)
                {
                    var sendWindow = await MailSendWindow.MakeCirculationSendWindowModelAsync(null, draftMVM, window);
                    if (sendWindow.ShowDialog() == false)
                    {
                        return;
                    }
                }
                else
                {
                    await OpenNewWindow(window, messageVM);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>Shows the message in its own window (MailMessageWindow).</summary>
        public static Task OpenNewWindow(Window window, MessageBaseVM messageVM)
        {
            new MailMessageWindow(messageVM, window.ToWindowPosition(WindowStartupLocation.CenterOwner)).Show();
            return Task.CompletedTask;
        }
    }
}
