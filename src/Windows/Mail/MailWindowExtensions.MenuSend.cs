/*
 * Extension methods on WPF windows and mail view models that send messages through a custom mail
 * menu and open modal mail view or save dialogs. Sending first checks that the menu's folder
 * exists, then fetches each message's mail data and sends it one at a time. Failures for single
 * messages are collected and shown together in one message box. A Closed handler on the owner
 * stops the loop once the window closes and is removed in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DXGrid.TreeList;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Windows.Mail
{
    public static partial class MailWindowExtensions
    {
        public static async Task CreateMailSend(this Window owner, CustomMailMenu menu, IReadOnlyList<MessageBaseVM> messages)
        {
            // Set by the Closed handler and checked before and after the data fetch, so no new
            // send starts after the owner closes.
            var ownerClosed = false;

            EventHandler handler = new EventHandler((sender, e) =>
            {
                ownerClosed = true;
            });
            owner.Closed += handler;

            try
            {
                if (!Directory.Exists(menu.PromoteFilePath))
                {
                    owner.NShowMessageBox("Mail Menu Error", menu.PromoteFilePath);
                    return;
                }

                var errorMsgs = new List<string>();

                // Iterates a copied list, so later changes to the caller's list do not affect this
                // loop.
                var items = messages.ToList();
                foreach (var messageVM in items)
                {
                    if (ownerClosed)
                        break;

                    // A failure here is recorded and the loop moves on to the next message.
                    try
                    {
                        var mailData = await messageVM.GetMailDataAsync();

                        if (ownerClosed)
                            break;

                        await PortalWindow.SendMailAsync(Portal.User, menu, messageVM.Title, mailData, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        ex.DXTrace();

                        // Messages with no title get a fixed label in the error summary.
                        var msg = string.IsNullOrEmpty(messageVM.Title) ? "제목없는 메일" : messageVM.Title;
                        errorMsgs.Add($"{msg} 메일 전송 오류 : {ex.GetMessageAndStackTraceAll()}");
                    }
                }

                // For example, three messages with one failing produce one box with one line; no
                // box appears if the owner has closed.
                if (ownerClosed == false && errorMsgs.Count > 0)
                    owner.NShowMessageBox("메일 전송 오류 안내", String.Join("\r\n", errorMsgs));
            }
            catch (Exception ex)
            {
                ex.DXTrace();
                owner.NShowMessageBox("Create Mail Send Error", ex.GetMessageAndStackTraceAll());
            }
            finally
            {
                owner.Closed -= handler;
            }
        }

        public static async Task DoModal_ViewMail(this CardMailInfo mailInfo, PortalVM portalVM, Window window)
        {
            PortalWindow.NewModalMailViewWindow(window, await MailConvertor.ToMessageBaseVM(mailInfo, portalVM));
        }

        public static async Task DoModal_ViewMail(this MailVM mailVM, CardMailItem sentMailItem, Window window)
        {
            PortalWindow.NewModalMailViewWindow(window, await PortalWindowExtensions.ToMailReceiptMessageVM(mailVM, sentMailItem, window));
        }

        public static async Task DoModal_ModifySaveMail(this MessageBaseVM messageVM, Window window)
        {
            var mailText = await messageVM.GetMessageTextAsync();
            // Shows the save dialog modally, after the message text has loaded.
            new MailSaveWindow(mailText, messageVM, window).ShowDialog();
        }
    }
}
