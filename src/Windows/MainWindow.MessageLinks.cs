/*
 * Opens mail views, links and project items in response to user actions and notification clicks
 * from the main window. Each public entry point first awaits UnchangedAndSaveConfirmAsync and does
 * nothing more if it returns false. Three of those entry points then hand the opening task to
 * MailCommandDispatcher.Dispatch instead of awaiting it. CommandProcess routes a ShareRequest to a
 * handler chosen by its Step. When the background worker completes, the accounts subscribed to
 * UnanalyzedMessageAdded are brought in line with the current list of unanalyzed accounts.
 */
using Jaldevo.App.Data;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace LanvaNo.Windows
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// 메일 EML 파일을 읽어 메일 뷰 윈도우를 표시한다.
        /// </summary>
        /// <param name="emlFilePath">EML 파일 경로</param>
        public async Task ViewMessage(string emlFilePath)
        {
            if (await UnchangedAndSaveConfirmAsync(CirculationCommandKind.None) == false)
                return;

            // The mail view opens as an ownerless window, so its position is computed here rather
            // than taken from an owner.
            OwnerlessWindowPosition pos = GetOwnerlessWindowPosition();

            // The OpenAsync task is dispatched, not awaited, so this method returns before the
            // mail view has finished opening.
            MailCommandDispatcher.Dispatch(viewModel.AppContext.CreateMailViewRequest(emlFilePath).OpenAsync(pos));
        }

        /// <summary>
        /// 링크로 메일 뷰 윈도우를 표시한다.
        /// </summary>
        /// <param name="link">링크</param>
        public async Task ViewMessageFromLink(string link)
        {
            if (await UnchangedAndSaveConfirmAsync(CirculationCommandKind.None) == false)
                return;

            // This window is passed along so the opened view can relate to it, and the task is
            // dispatched rather than awaited.
            MailCommandDispatcher.Dispatch(ViewModel.OpenLinkAsync(link, this));
        }

        /// <summary>
        /// 명령을 수행한다.
        /// </summary>
        /// <param name="request">명령을 위한 요청 객체</param>
        private async Task CommandProcess(ShareRequest request)
        {
            // A Step that matches none of the cases falls through and nothing happens.
            switch (request.Step)
            {
                case ShareStep.Open:
                    await OpenShareRequestAsync(request);
                    break;
                case ShareStep.Link:
                    OpenShareLink(request.Data);
                    break;
                case ShareStep.Account:
                    await OpenShareAccountAsync(request, request.Id);
                    break;
                case ShareStep.Project:
                    // For Project, Data must be a JToken, which is deserialized into
                    // ProjectShareInfo. Any other type throws InvalidCastException at the cast.
                    await ShareProjectAsync(CreateShareData(((JToken)request.Data).ToObject<ProjectShareInfo>()));
                    break;
            }
        }

        /// <summary>
        /// 알림 라벨을 클릭했을 때 링크로 이동한다.
        /// </summary>
        /// <param name="link">이동할 URL</param>
        public async Task ReadMessageInNotificationLabelUrlClicked(string link)
        {
            // Unlike the other entry points, this one passes Link as the command kind to the
            // confirmation.
            if (await UnchangedAndSaveConfirmAsync(CirculationCommandKind.Link) == false)
                return;

            // Passing true to GetScheduleManager before opening the link; the notification area is
            // then refreshed and the window brought to front.
            GetScheduleManager(true).OpenLink(link);

            RefreshProjectNotification();
            Activate();
        }

        /// <summary>
        /// 알림 라벨을 클릭했을 때 메세지를 읽는다.
        /// </summary>
        /// <param name="nemlFilePath">NMEL 파일 경로</param>
        public async Task ReadMessageInNotificationLabelClicked(string nemlFilePath)
        {
            if (await UnchangedAndSaveConfirmAsync(CirculationCommandKind.None) == false)
                return;

            NemlData nemlData = NemlData.Load(nemlFilePath);
            MailCommandDispatcher.Dispatch(ViewModel.OpenNemlAsync(nemlData, this));
        }

        private async void ProjectCenter_Notification_ProjectNotificationClick(object sender, ProjectNotificationClickEventArgs e)
        {
            // When called off the UI thread the click is dropped, not marshalled to it.
            if (CheckAccess() == false)
                return;

            TryDismissProjectNotification();

            // The as casts give null when ClickMessage is not of the expected type, and that null
            // is passed on unchanged.
            if (e.ClickIndicatorType is iEMPProjectNotificationClickType.MAIL)
            {
                await this.mailControl.ShowProjectMailAsync(e.ClickAccountId, e.ClickMessage as ProjectMessageHeader);
            }
            else if (e.ClickIndicatorType is iEMPProjectNotificationClickType.PROJECT)
            {
                await this.mailControl.ShowProjectCommentAsync(e.ClickAccountId, e.ClickMessage as ProjectComment);
            }
            else
            {
                // Any other click type only selects the account. A false result shows a warning
                // instead of opening anything.
                bool isPrjMail = await this.mailControl.SelectAccountAsync(e.ClickAccountId);

                if (isPrjMail == false)
                {
                    ShowWarningMessage(StringResourceLoader.GetString(25864));
                }
            }

            Activate();
        }

        private async void UnanalyzedBackgroundMailWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                List<MailAccount> unanalyzedAccounts = await viewModel.Accounts.GetUnanalyzedAccountsAsync();

                // ToList takes a snapshot of the difference first, because the loop removes items
                // from the list being compared. For example, with tracked {A,B} and current {B,C},
                // A is unsubscribed here.
                foreach (MailAccount account in this.unanalyzedSubscribedAccounts.Except(unanalyzedAccounts).ToList())
                {
                    account.UnanalyzedMessageAdded -= Account_UnanalyzedMessageAdded;
                    this.unanalyzedSubscribedAccounts.Remove(account);
                }

                // Except skips accounts already tracked, so no handler is attached twice.
                // Continuing the example, only C is subscribed, leaving {B,C}.
                foreach (MailAccount account in unanalyzedAccounts.Except(this.unanalyzedSubscribedAccounts))
                {
                    account.UnanalyzedMessageAdded += Account_UnanalyzedMessageAdded;
                    this.unanalyzedSubscribedAccounts.Add(account);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported here because an async void handler has no caller to pass
                // them to.
                ErrorReporter.Report(ex, StringResourceLoader.GetString(27322), StringResourceLoader.GetString(27240));
            }
        }
    }
}
