/*
 * Routes mail actions from a window to the mail event and data managers. These actions are sending
 * a message by its concrete view-model type, opening a card's mail, showing the send window, and
 * expanding message lists with thread mails. Sending only runs the before-send hook for the
 * matched type and reports its result. The list overload asks the user once, then fetches threads
 * one message at a time and appends them to a copy of the input.
 */
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Jaldevo.App;
using LanvaNo.Types.MessageState;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// 메일 리스트 화면 확장기능 정리
    /// </summary>
    public static partial class MailWindowExtensions
    {
        /// <summary>
        /// 메일 전송 처리
        /// </summary>
        /// <param name="window"></param>
        /// <param name="messageVM"></param>
        /// <returns></returns>
        public static async Task<Boolean> MailSend(Window window, MessageBaseVM messageVM)
        {
            // Only MailMessageVM, ProjectMessageVM and CirculationMessageVM are dispatched; any
            // other type, or null, matches no case and falls through to return true without
            // calling BeforeMailSend.
            switch (messageVM)
            {
                case MailMessageVM _:
                    // A false result from the before-send hook stops here and is returned as
                    // false; true breaks out to the final return.
                    if (!await SendMailMessage(messageVM as MailMessageVM))
                        return false;
                    break;
                case ProjectMessageVM _:
                    if (!await SendProjectMessage(messageVM as ProjectMessageVM))
                        return false;
                    break;
                case CirculationMessageVM _:
                    if (!await SendCirculationMessage(messageVM as CirculationMessageVM))
                        return false;
                    break;
            }

            return true;

            // 메일 전송 처리
            async Task<Boolean> SendMailMessage(MailMessageVM mailMessageVM)
            {
                // Each local function captures the outer window parameter, passes its typed
                // message to BeforeMailSend, and returns that result unchanged.
                if (!await MailEventManager.BeforeMailSend(window, mailMessageVM))
                    return false;

                return true;
            }

            // 프로젝트 작업보고 메일 전송
            async Task<Boolean> SendProjectMessage(ProjectMessageVM projectMessageVM)
            {
                if (!await MailEventManager.BeforeMailSend(window, projectMessageVM))
                    return false;

                return true;
            }

            // 전자결재 기안 메일 전송
            async Task<Boolean> SendCirculationMessage(CirculationMessageVM circulationMessageVM)
            {
                if (!await MailEventManager.BeforeMailSend(window, circulationMessageVM))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// 메일 열기
        /// </summary>
        /// <param name="window"></param>
        /// <param name="mailInfo"></param>
        /// <param name="portalVM"></param>
        public static async Task MailOpen(Window window, Types.Card.CardMailInfo mailInfo, ViewModel.PortalVM portalVM)
        {
            // The view model is awaited before the window call, so MailBoxMessageManagerWindow
            // always receives the completed lookup result.
            var messageVM = await MailDataManager.GetMailMessageInfo(mailInfo, portalVM);

            // 메일 조회
            await MailBoxMessageManagerWindow(window, messageVM);
        }

        /// <summary>
        /// 메일 전송 창 호출 처리
        /// </summary>
        /// <param name="window"></param>
        /// <param name="messageVM"></param>
        /// <returns></returns>
        public static async Task MailSendWindow(Window window, MessageBaseVM messageVM)
        {
            // window.Owner is passed as the owner, with the calling window as a separate third
            // argument.
            var mailSendWindow = await MailEventManager.BeforeMailSendWindow(window.Owner, messageVM, window);
            // Show is modeless, so this method returns without waiting for the send window to
            // close.
            mailSendWindow.Show();
        }

        /// <summary>
        /// 스레드 메일 목록 정보 화면 조회
        /// </summary>
        /// <param name="window"></param>
        /// <param name="mailVM"></param>
        /// <param name="message"></param>
        /// <param name="withThreadMails"></param>
        /// <returns></returns>
        public static async Task MailListWithThreadMails(Window window, MailVM mailVM, MailMessageVM message, Boolean withThreadMails)
        {
            // Wraps the single message in a one-item list so the list-based GetMailListWithThread
            // can be reused.
            await MailDataManager.GetMailListWithThread(window, mailVM, new List<MailMessageVM>() { message }, withThreadMails);
        }

        /// <summary>
        /// 스레드 메일 목록 조회 여부 파악
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="window"></param>
        /// <param name="withThreadMails"></param>
        /// <returns></returns>
        public static async Task<List<MailMessageVM>> MailListWithThreadMails(List<MailMessageVM> messages, Window window, Boolean withThreadMails)
        {
            // ToList copies the input, so appended thread mails never modify the caller's list and
            // the original messages stay first. For example, two messages where one has a
            // three-mail thread yield five entries.
            var retMessages = messages.ToList();

            // The question is asked only when threads were requested and at least one message has
            // MailMessageFlagNewSet equal to 1; otherwise the unchanged copy is returned without
            // prompting.
            if (withThreadMails &&
                messages.Any(message => message.Message.MailMessageFlagNewSet == 1))
            {
                // Answering No returns null rather than a list, so callers must treat null as a
                // cancel and not as an empty result.
                if (!RuntimeMessageBoxManager.BoxShowQuestionYesNo(window, "LBL.MAIL.QUESTION.THREAD_MAIL_GET"))
                    return null;

                // 한 번에 한개씩만 조회
                using (var messageFor = messages.GetEnumerator())
                {
                    while (messageFor.MoveNext())
                    {
                        var message = messageFor.Current;
                        if (message.Message.MailMessageFlagNewSet != 1)
                            continue;

                        var mails = await message.GetMailListWithThread();
                        // Fetched mails are appended as returned, with no check against messages
                        // already in the list.
                        retMessages.AddRange(mails);
                    }
                }
            }

            return retMessages;
        }
    }
}
