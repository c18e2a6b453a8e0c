/*
 * Handlers behind the browser control's API: one reports refresh status, one opens a mail message
 * window, and the rest send replies to notice and schedule messages. Refresh status reads the
 * shared errorMessage and currentData fields. Schedule replies use the shared
 * replyingScheduleMessages collection so that only one reply per message runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Web;
using LanvaNo.Common;
using LanvaNo.Dialogs;
using LanvaNo.Enumerator;
using LanvaNo.Services;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        /// <summary>
        /// Order matters: a stored error wins over everything, then no data means idle, and only
        /// then is progress computed; every branch returns a success result, with the state carried
        /// in status.
        /// </summary>
        private async Task<ApiResult> HandleApi_GetRefreshStatus()
        {
            string error = this.errorMessage;
            if (error != null)
            {
                MessageContextResponseObj response = new MessageContextResponseObj();
                response.status = "error";
                response.message = error;
                return ApiResult.Success(response);
            }

            RefreshData data = this.currentData;
            if (data == null)
            {
                MessageContextResponseObj response = new MessageContextResponseObj();
                response.status = "idle";
                return ApiResult.Success(response);
            }

            return await this.GetRefreshProgress(data);
        }

        private async Task<ApiResult> HandleApi_ViewMailMessage(string param)
        {
            // A parameter that does not resolve to a message yields a success result with a null
            // payload, not a failure.
            var message = this.AsMessage(param);
            if (message == null)
            {
                return ApiResult.Success(null);
            }

            var mailWindow = await MessageWindowService.ShowMailMessageWindow(message);
            return ApiResult.Success(mailWindow);
        }

        private async Task ViewProjectMessage(MessageBaseVM messageVm)
        {
            // The direct cast throws if the view model is not a ProjectMessageVM.
            ProjectMessageVM pmsg = (ProjectMessageVM)messageVm;

            await ProjectWindowService.Instance.ShowProjectMessage(pmsg.ProjectID, pmsg.Project.Name, pmsg.MessageID);
        }

        private async Task SendNoticeReply(MailMessageVM message)
        {
            if (!MailHelper.IsNoticeMessage(message))
            {
                throw new Exception("项目类型不正确");
            }

            this.PrepareNoticeReply(message);

            MemoDialog dialog = new MemoDialog(DialogHelper.GetOwnerWindow(this.Context, WindowStartupLocation.CenterOwner), message.Subject);
            bool? dialogResult = dialog.ShowDialog();
            // A null result (dialog closed) and false (cancelled) both end here without sending or
            // refreshing.
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                return;
            }

            await MessageReplyService.SendNoticeReply(message, dialog.Memo);
            // The refresh runs only after the send has completed without throwing.
            this.RefreshMessage(message);
        }

        private async Task SendScheduleReply(MailMessageVM message, EventStatus status)
        {
            MailMessageBody body = message.Body;
            // A missing body gives a null calendar, which is left for CheckCalendar to reject.
            Ical.Net.Calendar schedule = body != null ? ScheduleMailService.ParseCalendar(body) : null;
            if (!this.CheckCalendar(message, schedule))
            {
                throw new Exception("解析邮件失败");
            }

            // Replying with the status the message already has is a silent no-op.
            if (ScheduleMailService.ParseEventStatus(message.Body) == status)
            {
                return;
            }

            if (ScheduleMailService.IsExpired(schedule))
            {
                throw new Exception("日程同步邮件验证失败");
            }

            var onlineAccounts = this.Context.OnlineAccounts;
            // If several online accounts own the schedule, their order in OnlineAccounts decides
            // which one is used.
            MailAccountVM ownerAccount = ((IEnumerable<MailAccountVM>)onlineAccounts)
                .FirstOrDefault(account => ScheduleMailService.IsScheduleOwner(account, schedule));
            if (ownerAccount == null)
            {
                throw new Exception("未找到日程对应的邮件账户");
            }

            // Add returns false when a reply for this message is already in progress, so a
            // repeated request returns quietly instead of sending twice.
            if (!this.replyingScheduleMessages.Add(message))
            {
                return;
            }

            // The finally block releases the guard whether confirmation is declined, sending
            // throws or the calendar update fails.
            try
            {
                if (!await this.ConfirmScheduleReply(message, status, schedule, ownerAccount))
                {
                    return;
                }

                await ScheduleMailService.SendScheduleReply(message, status);

                // The event is added to the calendar only for a confirmation, and only after the
                // reply was sent.
                if (status == EventStatus.Confirmed)
                {
                    await this.AddScheduleToCalendar(message, schedule, ownerAccount);
                }
            }
            finally
            {
                this.replyingScheduleMessages.Remove(message);
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller at once, and the caller cannot await the
        /// action or catch its exceptions.
        /// </summary>
        private async void RunOnUIThread(Action action)
        {
            await DispatcherHelper.RunUIThread(action);
        }
    }
}
