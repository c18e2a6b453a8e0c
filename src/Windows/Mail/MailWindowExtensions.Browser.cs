using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System.Threading.Tasks;
using System.Windows;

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

        /// <summary>Shows the message in its own window (MailMessageWindow).</summary>
        public static Task OpenNewWindow(Window window, MessageBaseVM messageVM)
        {
            new MailMessageWindow(messageVM, window.ToWindowPosition(WindowStartupLocation.CenterOwner)).Show();
            return Task.CompletedTask;
        }
    }
}
