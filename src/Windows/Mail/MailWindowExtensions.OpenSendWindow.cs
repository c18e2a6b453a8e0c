/*
 * Extension methods that let a WPF Window open mail windows, plus a static helper that applies a
 * label to a batch of messages. Each send overload awaits the creation of a MailSendWindow and
 * then shows it. The two CardMailInfo overloads first fetch the message through EwayBNSMessageCore
 * using a PortalVM.
 */
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Web.EwayBNS;
using Jaldevo.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    public static partial class MailWindowExtensions
    {
        public static async Task OpenMailMessagesAsync(this Window window, MailVM mailVM, MailMessageVM message, bool withThreadMails)
        {
            // Wraps the single message in a one-element list so it can go through the list
            // overload.
            await window.OpenMailMessagesAsync(mailVM, new List<MailMessageVM> { message }, withThreadMails);
        }

        public static async Task ApplyLabelAsync<T>(List<T> targetMessages, MailLabel label) where T : MessageBaseVM
        {
            // The first element decides the handler. An empty list gives null here, matches no
            // branch, and nothing is applied. Every element must be the same type as the first, or
            // Cast throws when ToList enumerates it.
            var first = targetMessages.FirstOrDefault();
            if (first is MailMessageVM mailMessage)
            {
                // The label is applied through the Mail of the first message, for the whole list.
                await mailMessage.Mail.ApplyLabelAsync(targetMessages.Cast<MailMessageVM>().ToList(), label);
            }
            else if (first is ProjectMessageVM)
            {
                await ProjectVM.Instance.ApplyLabelAsync(targetMessages.Cast<ProjectMessageVM>().ToList(), label);
            }
            else if (first is CirculationMessageVM)
            {
                await CirculationVM.Instance.ApplyLabelAsync(targetMessages.Cast<CirculationMessageVM>().ToList(), label);
            }
        }

        public static async Task OpenMailSendWindowAsync(this Window window, MessageBaseVM messageVM, bool replyAll)
        {
            // The calling window's Dispatcher and the window itself are passed to the factory.
            var mailWindow = await global::LanvaNo.Windows.Mail.MailSendWindow.OpenNewWindowAsync(window.Dispatcher, messageVM, replyAll, window);
            // Show is non-modal, so this method returns without waiting for the send window to
            // close.
            mailWindow.Show();
        }

        public static async Task OpenMailSendWindowAsync(this Window window, MessageBaseVM messageVM, CardMailInfo mailInfo, PortalVM portalVM)
        {
            // The message is built from the card's mail info and the portal before any window
            // opens.
            var messageEx = await EwayBNSMessageCore.GetMessageAsync(mailInfo, portalVM);

            await window.OpenMailMessageWindowAsync(messageEx, true);
        }

        public static async Task OpenMailSendWindowAsync(this Window window, MessageBaseVM messageVM, CardContactInfo contactInfo, CardMailInfo mailInfo, PortalVM portalVM)
        {
            var messageEx = await EwayBNSMessageCore.GetMessageAsync(mailInfo, portalVM);

            // The contact info goes to the factory along with the fetched message.
            var mailWindow = await global::LanvaNo.Windows.Mail.MailSendWindow.OpenNewWindowAsync(window.Dispatcher, messageEx, contactInfo, window);
            mailWindow.Show();
        }
    }
}
