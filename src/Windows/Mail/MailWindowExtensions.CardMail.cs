/*
 * Finds the mail message behind a card's mail record and moves a single message, all through
 * extension methods that run their mail calls inside the window's RunWithMessageBoxAsync wrapper.
 * For a sent item, the account is matched by sender address and its sent items are searched. For
 * card mail info, each account's Inbox and SentItem folders are searched in turn, the newest hit
 * is taken, and its thread is then searched for its earliest message. Migration wraps one message
 * in a list and hands it to the move service.
 */
using Ical.Net.CalendarComponents;
using Jaldevo.Api.Helpers;
using Jaldevo.App.Interface.Mail.Controller;
using Jaldevo.Core;
using LanvaNo.Core.Mail.Services;
using LanvaNo.Services;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mail.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    public static partial class MailWindowExtensions 
    {
        public static async Task<MailMessageVM> GetFirstMessageOfSentMailAsync(this CardMailItem sentMailItem, MailVM mailVM, Window window)
        {
            // When several accounts share the From address only the first is used; when none
            // match, an exception is thrown before any search runs.
            var accountVM = mailVM.Accounts.FirstOrDefault(a => a.FromMailAddress() == sentMailItem.From);
            if (accountVM == null) throw new Exception("Mail account bulunamadı");

            var sentMail = await sentMailItem.GetSentItemAsync(accountVM, window);
            if (sentMail == null) throw new Exception("Mail bulunamadı");

            return sentMail;
        }

        static async Task<MailMessageVM> GetSentItemAsync(this CardMailItem sentMailItem, MailAccountVM accountVM, Window window)
        {
            MailMessageVM mailMessageVM = null;

            // The result is captured through the closure, so it stays null if the lambda never
            // assigns it, and the public caller then throws.
            await window.RunWithMessageBoxAsync(async () =>
            {
                mailMessageVM = await accountVM.SearchSentItemAsync(MailSearchVMMapper.Convert(sentMailItem));
            }, null);

            return mailMessageVM;
        }

        public static async Task<MailMessageVM> GetFirstMessageOfCardMailAsync(this CardMailInfo mailInfo, MailVM mailVM, Window window)
        {
            MailMessageVM mailMessageVM = null;

            // Accounts are tried in order, and the first account with any match ends the loop even
            // if its thread lookup then returns null.
            foreach (var account in mailVM.Accounts)
            {
                var messages = await mailInfo.GetMailMessagesByCardMailInfoAsync(account, window);
                if (messages == null || !messages.Any()) continue;

                // Empty results were skipped above, so First() always has an element here; the
                // newest message by sent time is chosen.
                var firstMessageItem = messages.OrderByDescending(p => p.SentDateTimeOffset).First();
                if (firstMessageItem != null)
                {
                    mailMessageVM = await firstMessageItem.GetFirstMailMessageAsync(account, window);
                    break;
                }
            }

            return mailMessageVM;
        }

        static async Task<MailMessageVM> GetFirstMailMessageAsync(this MailMessageVM firstMessageItem, MailAccountVM accountVM, Window window)
        {
            // A message without a thread id is returned as it is, with no second search.
            if (firstMessageItem.ThreadId == null) return firstMessageItem;

            var folders = new[] { MailSpecialFolders.Inbox, MailSpecialFolders.SentItem };
            // The search task is created here and only awaited inside the wrapper below.
            var firstMessageResult = MailSearchExtensions.SearchAsync(new MailSearchVM(firstMessageItem.ThreadId), accountVM.Folders.Where(f => folders.Contains(f.Type)));

            var items = await window.RunWithMessageBoxAsync(async () => await firstMessageResult);

            // Within the thread, the oldest message by sent time is returned, or null if no result
            // carries the same thread id.
            var firstMessage = items.OrderBy(p => p.SentDateTimeOffset).FirstOrDefault(m => m.ThreadId == firstMessageItem.ThreadId);

            return firstMessage;
        }

        static async Task<IEnumerable<MailMessageVM>> GetMailMessagesByCardMailInfoAsync(this CardMailInfo mailInfo, MailAccountVM accountVM, Window window)
        {
            var search = MailSearchVMMapper.Convert(mailInfo);

            var folders = new[] { MailSpecialFolders.Inbox, MailSpecialFolders.SentItem };
            var messageResult = MailSearchExtensions.SearchAsync(search, accountVM.Folders.Where(f => folders.Contains(f.Type)));

            var items = await window.RunWithMessageBoxAsync(async () => await messageResult);

            return items;
        }

        public static async Task MigrateMailAsync(this MailMessageVM mailMessageVM, Window window, bool moveToTrashIfExists)
        {
            // The search criteria come from the mailbox of the message's own account.
            var searchVM = MailSearchVMMapper.Convert(mailMessageVM.Account.Mailbox);
            var messages = new List<MailMessageVM> { mailMessageVM };

            await window.RunWithMessageBoxAsync(async () => await MailMoveService.MigrateMessagesAsync(searchVM, messages, moveToTrashIfExists), null);
        }
    }
}
