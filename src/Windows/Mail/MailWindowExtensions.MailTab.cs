using MessageLauncher;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>The helpers that the built pieces of MailWindowExtensions call.</summary>
    public static partial class MailWindowExtensions
    {
        /// <summary>The program's mail view model.</summary>
        static MailVM MailVM => ViewModelFactory.GetInstance().MailVM;

        /// <summary>Opens the child window over this one.</summary>
        static void Adapt(this Window owner, Window child) => child.Owner = owner;

        /// <summary>Passes the message on: the compose window with it forwarded; false when there is none to pass on.</summary>
        public static async Task<bool> CirculateMail(Window window, MessageBaseVM messageVM)
        {
            var mailWindow = await MailSendWindow.LoadAsForward(MailVM.MailAccounts.ToList(), messageVM, window);
            mailWindow?.Show();
            return mailWindow != null;
        }

        /// <summary>Copies the messages of the account into a folder chosen in the folder window.</summary>
        public static Task CopyMessagesToFolder(this Window window, object account, List<MailMessageVM> messages, bool withThreadMails) =>
            messages.Count == 0 ? Task.CompletedTask : window.CopyToFolderAsync(MailVM, messages, withThreadMails);

        /// <summary>The messages, all of one account, with their thread mails; null when there are none.</summary>
        static async Task<List<MailMessageVM>> CheckAndGetMessageVMAsync(this Window window, List<MailMessageVM> messages, bool withThreadMails)
        {
            if (messages == null || messages.Count == 0)
                return null;
            CheckAndGetOwnerAccountVM(MailVM, messages);
            return await window.GetMessagesWithThreadList(messages, withThreadMails);
        }

        /// <summary>The job's state that MailLoadContext.MoveThreadMailsAsync works on.</summary>
        internal sealed partial class MailLoadContext
        {
            public Window window;
            public List<MailMessageVM> messages;
            public bool withThreadMails;
            public MailVM mailVM;
            public MailFolderVM selectedFolderVM;
        }

        extension(MailMessageVM message)
        {
            /// <summary>The program's mail view model, which holds the message's account.</summary>
            public MailVM MailVM => ViewModelFactory.GetInstance().MailVM;
        }
    }

    /// <summary>A wait shown while a longer job runs: the busy cursor, until disposed.</summary>
    static class Context
    {
        public static IDisposable StartNew(Window owner, string text)
        {
            var previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            return new Restorer(() => Mouse.OverrideCursor = previous);
        }

        private sealed class Restorer : IDisposable
        {
            private readonly Action restore;

            public Restorer(Action restore) => this.restore = restore;

            public void Dispose() => restore();
        }
    }
}
