/*
 * Serves the mail browser control's async handlers for refresh data, message bodies,
 * project-message context, memo editing and replies to meeting invitations. Refresh and body
 * lookups wrap their results in ApiResult, so a response object comes back even when an error is
 * stored or no data is current. A schedule reply goes through these steps in order: validation, a
 * per-message in-progress guard, sending, recording the agenda response, and a commit that runs
 * only on acceptance.
 */
using DevExpress.Xpf.Grid;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Microsoft.Identity.Client;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.App.Controls;
using LanvaNo.Converters.Mail;
using LanvaNo.Dialogs;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        /// <summary>
        /// errorMessage is checked before currentData, so a stored error is reported even when data
        /// exists; _RefreshData runs only when there is no error and data is present.
        /// </summary>
        private async Task<ApiResult> LoadRefreshData()
        {
            if (errorMessage != null)
            {
                var response = new MessageContextResponseObj();
                response.Mode = StringResourceLoader.GetString(49177);
                response.ErrorMessage = errorMessage;
                return new ApiResult(response);
            }
            // currentData is read once into a local, so the null check and the _RefreshData call
            // see the same instance.
            RefreshData data = currentData;
            if (data == null)
            {
                var response = new MessageContextResponseObj();
                response.Mode = StringResourceLoader.GetString(50779);
                return new ApiResult(response);
            }
            return await _RefreshData(data);
        }

        private async Task<ApiResult> GetMessageBody(string param)
        {
            MessageBaseVM message = FindMessage(param);
            // An unmatched parameter gives an ApiResult holding null instead of throwing.
            if (message == null) return new ApiResult(null);
            return new ApiResult(await message.LoadBodyAsync());
        }

        private async Task SetContext()
        {
            // The cast requires messageVm to be a ProjectMessageVM; any other type throws
            // InvalidCastException.
            var item = (ProjectMessageVM)messageVm;
            await JaldevoAppApi.Agenda_Message_GetLink(JaldevoApp.GetCurrentCompanyToken(),
                item.PK, item.ProjectId, item.ItemId);
        }

        public async Task OpenMemoDialog(MailMessageVM message)
        {
            if (!message.CanEditMemo)
            {
                throw new InvalidOperationException(StringResourceLoader.GetString(64782));
            }
            // Loading the memo first makes the dialog open with the current memo text.
            EnsureMemoLoaded(message);

            var dialog = new MemoDialog(App.GetDialogOwner(WindowStartupLocation.CenterOwner), message.Memo);
            // ShowDialog returns a nullable bool; only true saves and refreshes, while false or
            // null leaves the memo untouched.
            if (dialog.ShowDialog() == true)
            {
                await message.SaveMemoAsync(dialog.Memo);
                RefreshMessage(message);
            }
        }

        private async Task ReplyScheduleAsync(MailMessageVM message, ScheduleReplyStatus status)
        {
            MailMessageBody body = message.MailBody;
            Ical.Net.Calendar schedule = body == null ? null : MailMessageAgendaReplyUtility.ParseSchedule(body);
            if (!IsScheduleOfMessage(message, schedule))
            {
                throw ExceptionFactory.Create(StringResourceLoader.GetString(49669));
            }
            // If the body already carries the requested status, nothing is sent.
            if (MailMessageAgendaReplyUtility.GetReplyStatus(message.MailBody) == status)
            {
                return;
            }
            if (!MailMessageAgendaReplyUtility.HasOrganizer(schedule))
            {
                throw ExceptionFactory.Create(StringResourceLoader.GetString(50118));
            }

            var onlineAccounts = App.OnlineMailAccounts;
            // The owning account is the online account whose address matches the receiver,
            // ignoring case.
            var ownerAccount = onlineAccounts.FirstOrDefault(a => string.Equals(a.EmailAddress, message.ReceiverEmailAddress, StringComparison.OrdinalIgnoreCase));
            if (ownerAccount == null)
            {
                throw ExceptionFactory.Create(StringResourceLoader.GetString(50082));
            }

            // Add returns false while a reply for this message is in progress, so an overlapping
            // request returns silently.
            if (!this.replyingScheduleMessages.Add(message))
            {
                return;
            }
            try
            {
                // When sending reports false, no agenda response is recorded and no commit is
                // sent.
                if (!await SendScheduleReplyAsync(ownerAccount, onlineAccounts, message, schedule, status))
                {
                    return;
                }
                await MailMessageAgendaReplyUtility.ReplyAgendaResponse(message, status);

                if (status == ScheduleReplyStatus.Accepted)
                {
                    await SendScheduleCommitAsync(ownerAccount, message, schedule);
                }
            }
            finally
            {
                // Removing in finally lets the message be replied to again after a failure or
                // exception.
                this.replyingScheduleMessages.Remove(message);
            }
        }

        /// <summary>
        /// Nothing can await an async void method, so an exception from action is raised on the
        /// synchronization context, not to the caller.
        /// </summary>
        private async void RunAction(Func<Task> action)
        {
            await action();
        }
    }
}
