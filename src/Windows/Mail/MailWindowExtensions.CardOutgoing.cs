/*
 * Extension helpers for mail windows: they find the outgoing message a card refers to, let the
 * user pick and apply a label, open a new internal mail built from an existing message, and move
 * messages to a chosen folder. The single-message move wraps its message in a list and calls the
 * list overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Label;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Circulation;
using LanvaNo.Windows.Card;

namespace LanvaNo.Windows.Mail
{
    public static partial class MailWindowExtensions
    {
        /// <summary>
        /// Uses the project's message when the card has a project code, otherwise the message from
        /// the mail account whose group matches. Any lookup that finds nothing throws
        /// InvalidOperationException, so a returned value is never null despite the nullable type.
        /// </summary>
        public static async Task<MessageBaseVM?> CreateMessageForOut(this PortalVM portalVM, Types.Card.CardMailInfo mailInfo)
        {
            if (mailInfo.ProjectCode.HasValue)
            {
                var projectMessage = await portalVM.ProjectVM.GetOutLetteredMessageAsync(mailInfo.ProjectCode.Value);
                if (projectMessage is null)
                    throw new InvalidOperationException("Сообщение проекта не найдено.");
                return projectMessage;
            }
            else
            {
                // Only the first account with a matching group is used, so later accounts with the
                // same group are ignored.
                var account = portalVM.MailVM.MailAccounts
                    .FirstOrDefault(a => a.GetMessageAccountInfo().Group == mailInfo.Group);

                if (account is null)
                    throw new InvalidOperationException("Сообщение проекта не найдено.");

                var mailMessage = await account.GetOutLetteredMessageAsync(mailInfo.MessageId);

                if (mailMessage is null)
                    throw new InvalidOperationException("Сообщение проекта не найдено.");
                return mailMessage;
            }
        }

        public static async Task ApplyLabel<T>(this Window window, List<T> targetMessages) where T : Message.ViewModel.MessageBaseVM
        {
            // The label dialog opens with null, and the label is applied only when the dialog
            // returns true.
            var label = new MailLabelEditWindow(null);
            label.Owner = window;
            if (label.ShowDialog() == true)
            {
                // Gets the label view model for the entered color and name, then applies its label
                // through another ApplyLabel call.
                var labelVM = await LabelService.Instance.GetLabelVMAsync(label.EditValue.Color, label.EditValue.Name);
                await window.ApplyLabel(targetMessages, labelVM.Label);
            }
        }

        public static async Task<bool> NewMail(this Window window, MessageBaseVM? messageVM)
        {
            // Returns false without opening anything when block-memo validation fails.
            if (!BlockCirculationService.ValidationOfBlockMemo(MainWindow.Instance, null))
                return false;
            // Builds a non-forward internal message from the existing header, then clears its
            // outbox parties.
            var message = new Types.Circulation.CirculationMessageHeader(messageVM.MailHeader, forward: false, null, null, Types.Circulation.CirculationMailType.InternalMessageType);
            message.Parties.Outbox.Clear();
            var circulationMessage = new Types.Circulation.CirculationMessage(message, messageVM.Body, messageVM.Content);
            // The send window is shown modelessly, so true only means it opened, not that mail was
            // sent.
            var mailSendWindow = await OpenMailWindow(Window.GetWindow(window), null, window, circulationMessage, null, false);
            mailSendWindow.Show();

            return true;
        }

        public static async Task MoveToFolder(this Window window, MailVM mailVM, List<MailMessageVM> messages, bool withThreadMails)
        {
            // A null folder means no target was chosen, and nothing moves.
            var selectedFolderVM = SelectTargetFolder(window, mailVM, messages);
            if (selectedFolderVM is null)
                return;
            await window.RunTaskAsync(() => MoveMailsAsync(window, selectedFolderVM, messages, withThreadMails), null);
        }

        public static async Task MoveToFolder(this Window window, MailVM mailVM, MailMessageVM message, bool withThreadMails)
        {
            // A one-item list lets the single message go through the list overload.
            var messages = new List<MailMessageVM>();
            messages.Add(message);
            await MoveToFolder(window, mailVM, messages, withThreadMails);
        }
    }
}
