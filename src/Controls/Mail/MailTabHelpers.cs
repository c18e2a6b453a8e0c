using Jaldevo.App.Classes;
using LanvaNo.Types.Mail;
using LanvaNo.Utility;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Mail.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The message box titles, from the program's string table (an absent one reads as its number).</summary>
    public static class Code
    {
        public static class Header
        {
            public static string PopDeleteMsg => ST.Get(Message_Code.PopDeleteMsg);

            public static string PopProcessFailed => ST.Get(Message_Code.PopProcessFailed);
        }
    }

    public static class SealModuleHelper
    {
        public static string GetExceptionMessageContent(Exception exception) => exception.Message;
    }

    public static class ErrorLogger
    {
        public static void Log(string message, string source, string kind) => Trace.TraceError("{0} ({1}, {2})", message, source, kind);
    }

    /// <summary>Read state of the list's messages, on their servers.</summary>
    public static class MailMessageDA
    {
        /// <summary>Sets the messages read or unread on their servers, folder by folder; ends once the servers have it.</summary>
        public static Task SetMessageRead(List<MessageBaseVM> items, bool hasRead, string account) =>
            Task.WhenAll(items.OfType<MailMessageVM>().GroupBy(m => m.Folder)
                .Select(folder => MailService.Instance.SetReadAsync(folder.Key.Account.MailAccount, folder.Key.FullName, folder.Select(m => m.Sid).ToList(), hasRead)));
    }

    public static class MailViewControlHelper
    {
        /// <summary>Deletes the messages (to Trash; in Trash, for good).</summary>
        public static async Task<bool> DeleteMessages(List<MailMessageVM> items, MailVM mailVM, string account, Window window)
        {
            foreach (var item in items)
                await item.DeleteAsync();
            return true;
        }
    }

    public static class MailMessageCommands
    {
        /// <summary>Asks whether the count messages are to be deleted (moved to Trash when moveToTrashIfExists).</summary>
        public static Task<bool> ConfirmDeleteMessagesAsync(FrameworkElement owner, int count, MailVM mailVM, bool permanently, bool moveToTrashIfExists) =>
            Task.FromResult(count > 0 && MsgBox.Custom(Code.Header.PopDeleteMsg, count.ToString(), 400.0, MessageBoxIcon.Question, MessageBoxButtons.YesNo, owner));
    }

    /// <summary>What the mail list's menu item is on: the mail view model of the shown list.</summary>
    public class MenuInformation
    {
        public static MenuInformation Instance { get; } = new MenuInformation();

        public MailMenuInformation CurrentMail { get; set; }
    }

    public class MailMenuInformation
    {
        public MailVM Mail { get; set; }
    }

    /// <summary>The label jobs of the mail list's menu over the selected messages.</summary>
    public static class GroupLabelModule
    {
        /// <summary>Opens the label window; its label (kept among the mail labels when new, else the kept one of that name) is set on the messages.</summary>
        public static async Task<bool> ShowLabelDialog(FrameworkElement owner, List<MailMessageVM> messages, bool newLabel)
        {
            if (messages.Count == 0)
                return false;
            var window = new MailLabelEditWindow(null) { Owner = Window.GetWindow(owner) };
            if (window.ShowDialog() != true)
                return false;
            var label = newLabel ? null : MailStore.Active.Labels.FirstOrDefault(l => l.Name == window.Label.Name);
            await MessageDataViewerService.ApplyLabelAsync(window, messages, label ?? window.GetLabel());
            return true;
        }

        public static async Task<bool> RemoveAllLabelsDialog(FrameworkElement owner, List<MailMessageVM> messages)
        {
            await MessageDataViewerService.RemoveFromAllLabelsAsync(Window.GetWindow(owner), messages);
            return messages.Count > 0;
        }

        /// <summary>Takes the label (the remove menu's item that was clicked) off the messages.</summary>
        public static async Task<bool> RemoveLabelsDialog(FrameworkElement owner, List<MailMessageVM> messages, MailLabel label)
        {
            if (label == null || messages.Count == 0)
                return false;
            await MessageDataViewerService.RemoveFromLabelAsync(Window.GetWindow(owner), messages, label);
            return true;
        }
    }

    /// <summary>The mail jobs that the list's host asks of the mail view model and that open windows.</summary>
    public static class MailVMWindowExtensions
    {
        public static async Task CreateReplyMail(this MailVM mailVM, MailMessageVM item) =>
            (await MailSendWindow.LoadAsReply(mailVM.MailAccounts.ToList(), item, false, Application.Current?.MainWindow))?.Show();

        public static async Task CreateReplyAllMail(this MailVM mailVM, MailMessageVM item) =>
            (await MailSendWindow.LoadAsReply(mailVM.MailAccounts.ToList(), item, true, Application.Current?.MainWindow))?.Show();

        public static async Task CreateForwardMail(this MailVM mailVM, MailMessageVM item) =>
            (await MailSendWindow.LoadAsForward(mailVM.MailAccounts.ToList(), item, Application.Current?.MainWindow))?.Show();

        extension(MailVM mailVM)
        {
            public MailMessageManager CSMManager => new MailMessageManager();
        }
    }

    /// <summary>Hands a job, named by the view model and member that do it, on to them.</summary>
    public class MailMessageManager
    {
        public async Task SendMsgAsync(string target, string member, object param)
        {
            if (target == nameof(MailAccountVM) && member == nameof(MailAccountVM.CreateViewSource) && param is ViewSourceParam source && source.Message != null)
                new MailViewSourceWindow(await MailAccountVM.CreateViewSource(source), source.Message, Application.Current?.MainWindow).Show();
        }
    }
}
