/*
 * Moves checked mail messages to a chosen folder or the junk folder, records when an owner window
 * closes, matches accounts by sid, and applies a label to a list of messages. Each mover passes
 * its messages and thread-mail flag to the window's CheckAndGetMessageVMAsync and stops if that
 * returns null. Otherwise it hands the returned list to a controller's MoveMailMessageAsync. The
 * mover classes take their inputs as public fields, which must be set before the move method is
 * called. SetLabelAsync picks its controller from the runtime type of the first message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.Controls;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Calendar;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;
using DevExpress.Mvvm;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// Mail Window Extensions
    /// </summary>
    public static partial class MailWindowExtensions
    {
        #region Mail Views
        /// <summary>
        /// Moves the checked messages (and thread mails) to the selected folder
        /// </summary>
        internal sealed partial class MailLoadContext
        {
            /// <summary>
            /// Moves through the controller of mailVM, whereas FolderMailMover uses the controller
            /// of the first target message.
            /// </summary>
            internal async Task MoveThreadMailsAsync()
            {
                var targetMessages = await window.CheckAndGetMessageVMAsync(messages, withThreadMails);
                if (targetMessages == null) return;

                await mailVM.Controller.MoveMailMessageAsync(targetMessages, selectedFolderVM);
            }
        }

        /// <summary>
        /// Moves the checked messages to the junk folder and collects their senders
        /// </summary>
        internal sealed class JunkMailMover
        {
            public Window window;
            public List<MailMessageVM> messages;
            public bool withThreadMails;
            public MailVM mailVM;
            public MailFolderVM junkFolderVM;
            public List<MailAddress> spamRegisterAddressList;
            public List<string> blackEmailList;

            internal async Task MoveJunkMailsAsync()
            {
                var targetMessages = await window.CheckAndGetMessageVMAsync(messages, withThreadMails);
                if (targetMessages == null) return;

                await mailVM.Controller.MoveMailMessageAsync(targetMessages, junkFolderVM);

                // The sender list is replaced on each successful call and built only after the
                // move finishes. It is built from the original messages, not targetMessages, so
                // thread mails added by the check add no senders. If the check returns null, the
                // previous list is kept.
                spamRegisterAddressList = new List<MailAddress>();
                foreach (var x in messages)
                {
                    spamRegisterAddressList.Add(await x.GetSenderAddressAsync());
                }
            }

            /// <summary>
            /// Compares the address's email string with blackEmailList, so blackEmailList must be
            /// assigned before this is called.
            /// </summary>
            internal bool IsBlackListed(MailAddress x) => blackEmailList.Contains(x.GetEmailAddress()) == true;
        }

        /// <summary>
        /// Moves the checked messages to the selected folder of their account
        /// </summary>
        internal sealed class FolderMailMover
        {
            public Window window;
            public List<MailMessageVM> messages;
            public bool withThreadMails;
            public MailFolderVM selectedFolderVM;

            internal async Task MoveFolderMailsAsync()
            {
                var targetMessages = await window.CheckAndGetMessageVMAsync(messages, withThreadMails);
                if (targetMessages == null) return;

                // All messages are moved through the first message's controller. First throws if
                // the list is empty.
                await targetMessages.First().Controller.MoveMailMessageAsync(targetMessages, selectedFolderVM);
            }
        }

        /// <summary>
        /// Remembers that the owner window was closed
        /// </summary>
        internal sealed class OwnerClosedHandler
        {
            /// <summary>
            /// Becomes true the first time OnOwnerClosed runs, and this class never resets it.
            /// </summary>
            public bool ownerClosed;

            internal void OnOwnerClosed(object sender, EventArgs args)
            {
                ownerClosed = true;
            }
        }

        /// <summary>
        /// Matches the mail account with the given sid
        /// </summary>
        internal sealed class AccountSidFilter
        {
            public string accountSid;

            /// <summary>
            /// Returns true only when the sids are equal (ordinal, case-sensitive comparison) and
            /// the account is active. A matching but inactive account gives false.
            /// </summary>
            internal bool MatchesAccount(MailAccountVM x)
            {
                if (string.Equals(x.Account.Sid, accountSid))
                {
                    return x.IsActive;
                }
                return false;
            }
        }
        #endregion

        #region Labels

        public static async Task SetLabelAsync<T>(List<T> targetMessages, MailLabel label) where T : MessageBaseVM
        {
            // An empty list gives null, which matches no branch, so nothing is labelled. The whole
            // list is cast to the first message's type, so a list that mixes message kinds fails
            // at the cast.
            var firstMessage = targetMessages.FirstOrDefault();

            if (firstMessage is MailMessageVM mailMessage)
            {
                await mailMessage.Controller.SetLabelAsync(targetMessages.Cast<MailMessageVM>().ToList(), label);
            }
            else if (firstMessage is ProjectMessageVM)
            {
                await ProjectController.GetInstance().SetLabelAsync(targetMessages.Cast<ProjectMessageVM>().ToList(), label);
            }
            else if (firstMessage is CirculationMessageVM)
            {
                await CirculationController.GetInstance().SetLabelAsync(targetMessages.Cast<CirculationMessageVM>().ToList(), label);
            }
        }

        #endregion

    }
}
