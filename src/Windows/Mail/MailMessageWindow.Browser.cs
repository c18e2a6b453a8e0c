using Jaldevo.App.Windows;
using LanvaNo.Controls.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>What the message window calls on the mail view model and its parent window, through the mail tab's jobs.</summary>
    public static class MailMessageWindowJobs
    {
        /// <summary>Moves the message (with its thread) to its account's Junk folder; true once it went.</summary>
        public static async Task<bool> SetSpamAsync(this MailVM mailVM, Window window, MailMessageVM message, bool withThreadMails)
        {
            await window.MoveSpamMail(mailVM, message, withThreadMails);
            return true;
        }

        /// <summary>Opens the reply to the message; true once its window is open.</summary>
        public static Task<bool> ReplyAsync(this MailVM mailVM, Window window, MailMessageVM message) => OpenReplyAsync(window, message, false);

        public static Task<bool> ReplyAllAsync(this MailVM mailVM, Window window, MailMessageVM message) => OpenReplyAsync(window, message, true);

        internal static async Task<bool> OpenReplyAsync(Window window, MessageBaseVM message, bool replyAll)
        {
            var sendWindow = await MailSendWindow.OpenNewWindowAsync(window.Dispatcher, message, replyAll, window);
            sendWindow?.Show();
            return sendWindow != null;
        }

        public static Task SetReadAsync(this MailVM mailVM, Window window, MailMessageVM message, bool read, bool withThreadMails)
            => MailWindowExtensions.MarkAsReadAsync(message, read);

        /// <summary>Deletes the message (to Trash); true for an account's message, which is gone from its folder.</summary>
        public static async Task<bool> DeleteAsync(this Window window, MessageBaseVM message)
        {
            await MailWindowExtensions.DeleteMessage(window, message);
            return message is MailMessageVM;
        }

        /// <summary>Opens the forward of the message.</summary>
        public static async Task ForwardAsync(this Window window, MessageBaseVM message)
        {
            var accounts = MainWindow.MailVM.MailAccounts.Where(account => account.IsActive).ToList();
            var sendWindow = await MailSendWindow.NewCreateFromForwardMessageBase(accounts, message, window);
            sendWindow?.Show();
        }

        /// <summary>Shows what went wrong to the user.</summary>
        public static void MsgBox(this Exception exception, string title = null, string source = null)
            => LanvaNo.Utility.MsgBox.Custom(title ?? Jaldevo.App.LanvaNo.CommonCaption, exception.Message, 400.0, LanvaNo.Utility.MessageBoxIcon.Error, LanvaNo.Utility.MessageBoxButtons.OK, null);
    }

    /// <summary>The notices that a message's window opened or closed, for other instances of the program: none listens here.</summary>
    public sealed class MessageSenderByInstance
    {
        public static MessageSenderByInstance Instance { get; } = new MessageSenderByInstance();

        public void SendMessageBaseOpenCommand(MessageBaseVM message) { }

        public void SendMessageBaseCloseCommand(MessageBaseVM message) { }
    }
}

namespace LanvaNo.Controls.Mail
{
    public partial class MailItemViewControl
    {
        /// <summary>Edits the memo of the message shown.</summary>
        public Task EditMemoAsync() => viewContentControl.OpenMemoDialog(ViewModel);
    }
}

namespace LanvaNo.Windows.Mail
{
    public partial class MailMessageWindow
    {
        /// <summary>The label submenus again: the labels the message lacks to apply, the ones it has to remove.</summary>
        private void UpdateLabelMenu()
        {
            foreach (var item in bsiApplyLabel.Items.OfType<DevExpress.Xpf.Bars.BarItem>().Where(IsNotNewLabel).ToList())
                bsiApplyLabel.Items.Remove(item);
            foreach (var item in bsiRemoveFromLabel.Items.OfType<DevExpress.Xpf.Bars.BarItem>().Where(IsNotRemoveFromAllLabels).ToList())
                bsiRemoveFromLabel.Items.Remove(item);
            var labels = LanvaNo.Types.Mail.MailStore.Active.Labels;
            PopulateLabelMenu(bsiApplyLabel, labels.Where(label => messageVM.Labels.All(shown => shown.Id != label.Id)).ToList(), ApplyLabelAsync);
            PopulateLabelMenu(bsiRemoveFromLabel, messageVM.Labels.ToList(), RemoveFromLabelAsync);
        }
    }
}
