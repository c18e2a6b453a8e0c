/*
 * Hosts the mail browser's web content and links it to the owning message window. Thread message
 * changes are turned into response objects and posted to the page's "receiveData" script. User
 * actions such as memos, comments, project sync and schedule replies go to the parent window's
 * view model through RequestCommand. The refresh loaders turn validation failures into ApiResult
 * errors. Most methods cast the parent window to MessageWindow, so the control must be hosted
 * inside one or the cast throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Ical.Net;
using Ical.Net.Serialization;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Base;
using Jaldevo.App.Extension;
using Jaldevo.App.Extension.Bars;
using Jaldevo.App.Web;
using Jaldevo.App.Web.Models;
using Jaldevo.App.Web.Settings;
using LanvaNo.Command;
using LanvaNo.Converters;
using LanvaNo.Controls.TreeList;
using LanvaNo.Models;
using LanvaNo.Models.Project;
using LanvaNo.Properties;
using LanvaNo.Types.Card;
using LanvaNo.Types.Message;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schema.Column;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.AppHostModules;
using LanvaNo.ViewModel.AppManager;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;

namespace LanvaNo.Controls.Mail {
    public partial class MailMessageBrowserControl : BrowserControlBase {

        /// <summary>
        /// Runs once per type, before the class is first used, and gives the shared flagProperties
        /// array its five entries.
        /// </summary>
        static MailMessageBrowserControl() {
            flagProperties = new string[] { "", "", "", "", "" };
        }

        #region 아이템목록 셋팅

        /// <summary>
        /// Acts only when the sender is a RefreshData; other senders are ignored. OfType drops any
        /// item that is not a MessageBaseVM, so only those reach the page. Each batch carries the
        /// caller's Reference and the local send time.
        /// </summary>
        private void Data_ThreadMessageCollectionChanged(object sender, ThreadMessageCollectionChangedEventArgs e) {
            if (sender is RefreshData data) {
                this.PostScript("receiveData",
                    new ThreadMessageInsertResponseObj() {
                        Datas = e.ThreadMessages.OfType<MessageBaseVM>().Select(x => new MessageResponseObj(x)).ToList(),
                        Reference = e.Reference,
                        Now = DateTime.Now
                    });
            }
        }

        #endregion

        #region 참조메모 추가

        /// <summary>
        /// Delegates to the view model's MEMO_ADD command and completes when that command
        /// completes.
        /// </summary>
        internal async Task OpenMemoDialog(MessageBaseVM message) {
            await ((MessageWindow)this.GetParentWindow()).GetMessageViewModel().RequestCommand(CommandManager.MEMO_ADD, message);
        }

        #endregion

        #region 공유자 근무현황 창

        /// <summary>
        /// The direct cast throws for any message that is not a ProjectMessageVM. ShowDialog blocks
        /// until the window closes, and setting Owner keeps it tied to the parent window.
        /// </summary>
        internal void ShowSharedUserActivityWindow(MessageBaseVM messageVm) {
            var vm = (ProjectMessageVM) messageVm;
            var window = new SharedUsersActivityWindow(vm) {Owner = this.GetParentWindow()};
            window.ShowDialog();
        }

        #endregion

        #region 프로젝트 메일 동기화

        /// <summary>
        /// The as-cast makes this a no-op for non-project messages. A SendType of 1 skips the sync;
        /// any other value triggers a BASE project sync.
        /// </summary>
        private void TryUploadProjectMail(MessageBaseVM messageVM) {
            var message = messageVM as ProjectMessageVM;
            if (message != null) {
                // 자기가 보낸게 아니라면 동기화
                if (message.MasterFields.SendType != 1) {
                    ((MessageWindow)this.GetParentWindow()).GetMessageViewModel()
                        .ShowProjectSync(message, ProjectTask.ProjectSyncType.BASE);
                }
            }
        }
        #endregion

        #region 의견달기/의견으로이동

        /// <summary>
        /// Runs MENU_FIND first and opens the inspector only when that returns SUCCESS. Circulation
        /// messages get the opinion tab and project messages the comment tab. Any other message
        /// type leaves the inspector unchanged.
        /// </summary>
        internal async Task GoToComment(MessageBaseVM messageVm) {
            var vm = (ProjectMessageVM) messageVm;

            var viewModel = ((MessageWindow)this.GetParentWindow()).GetMessageViewModel();
            if ((CommandResult)await viewModel.RequestCommand(CommandManager.MENU_FIND, vm) == CommandResult.SUCCESS) {
                switch (vm.MasterFields.MessageType) {
                    case CirculationMessage.MESSAGE_TYPE :
                        viewModel.ToggleInspector(true, CommandManager.INSPECTOR_TAB_OPINION);
                        break;
                    case ProjectMessage.MESSAGE_TYPE     :
                        viewModel.ToggleInspector(true, CommandManager.INSPECTOR_TAB_COMMENT);
                        break;
                }
            }
        }

        /// <summary>
        /// Queued at Background priority so it runs after pending higher-priority dispatcher work.
        /// The command's task is not awaited, so this method returns before the comment is added.
        /// </summary>
        internal void CreateNewComment(MessageBaseVM messageVm) {
            var vm = (ProjectMessageVM) messageVm;
            var viewModel = ((MessageWindow)this.GetParentWindow()).GetMessageViewModel();
            this.Dispatcher.BeginInvoke(new Action(() => {
                viewModel.RequestCommand(CommandManager.PROJECT_COMMENT_ADD, vm);
            }), DispatcherPriority.Background);
        }

        #endregion

        #region 일정 참조

        internal async Task ReplyScheduleAction(MessageBaseVM message, MailScheduleStatus status) {
        }

        /// <summary>
        /// Replying is allowed only when a schedule is present, its summary does not contain
        /// "Shared: ", and it is not the case that shared users are enabled AND the message was
        /// not sent by the owner.
        /// </summary>
        private bool CanReplyScheduleEvent(MessageBaseVM message, Ical.Net.Calendar schedule) {
            // 공유 일정은 참석자가 본인이라도 수락/거절/대기중이 되면 안됨
            return schedule != null
                   && !(schedule.GetSummary().IndexOf("Shared: ", StringComparison.OrdinalIgnoreCase) >= 0
                   || (AppCache.UseShareUser && !this.IsSentByOwner(message)));
        }

        /// <summary>
        /// The sender and owner addresses are compared case-insensitively, so differing letter case
        /// still counts as the owner.
        /// </summary>
        private bool IsSentByOwner(MessageBaseVM message) {
            return message.GetSenderEmail().Equals(message.GetOwnerEmail(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "accept" falls through to the exception.
        /// Tentative maps to NONE because it has no status of its own. A null action throws
        /// NullReferenceException from the first Equals.
        /// </summary>
        internal static MailScheduleStatus ParseScheduleAction(string action) {
            if (action.Equals("Accept")) {
                return MailScheduleStatus.ACCEPTED;
            }
            else if (action.Equals("Tentative")) {
                return MailScheduleStatus.NONE;
            }
            else if (action.Equals("Decline")) {
                return MailScheduleStatus.DECLINED;
            }

            throw new Exception(
                "로직 수정 필요(OUTLOOK 일정응답에서 지정 항목 외 받음) - " + action);
        }

        /// <summary>
        /// Only URLs that start with "mailto:" and contain "@" are handled; all others return
        /// without doing anything. The method also returns when the shared list has no selected
        /// MessageBaseVM, because it needs that item to restore the selection afterwards.
        /// </summary>
        internal static async Task OpenUrlAsync(string url) {
            var mailto = "mailto:";
            var at = "@";

            if (url.StartsWith(mailto) && url.Contains(at)) {
                if (!(MessageList.Instance.SelectedItem is MessageBaseVM messageVM)) {
                    return;
                }

                // Parsing through Uri means AbsoluteUri hands the shell a normalized, escaped
                // string.
                var redirectUri = new Uri(url);

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = redirectUri.AbsoluteUri;
                // UseShellExecute lets the operating system open the mailto URI with its
                // registered handler instead of treating it as an executable.
                startInfo.UseShellExecute = true;
                startInfo.CreateNoWindow = false;
                Process proc = new Process();
                proc.StartInfo = startInfo;
                proc.Start();

                // The view is refreshed.
                // The selection is then forced back to the same instance if the refresh moved it.
                MessageList.Instance.Messages.Refresh();

                // This is a reference comparison, so the exact instance captured before the
                // refresh is put back.
                if (MessageList.Instance.SelectedItem != messageVM) {
                    MessageList.Instance.SelectedItem = messageVM;
                }
            }
        }

        #endregion

        #region DataContexts

        /// <summary>
        /// Returns null both when the analyzer yields nothing and when its result fails IsValid, so
        /// callers only ever receive a valid card info.
        /// </summary>
        private CardMailInfo GetCardMailInfo2(MessageBaseVM messageVM) {
            var cardMailAnalyzer = this.GetCardMailAnalyzer(messageVM);
            var c = cardMailAnalyzer.GetValueOr(null, null);
            if (c != null) {
                if (c.IsValid()) {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first item taken from the message's schedule decides the type. An empty
        /// sequence gives CardType.NONE.
        /// </summary>
        private CardType GetCardType(MessageBaseVM messageVM) {
            var item = this.GetItems(messageVM.GetSchedule()).FirstOrDefault();
            if (item == null)
                return CardType.NONE;
            return CardSerializer.ConvertStringType(item);
        }

        #endregion

        #region RefreshAction

        /// <summary>
        /// All three loaders share one shape: they run a view-model command, then check the result.
        /// An invalid ValidationResult becomes an INVALID_ARGUMENT ApiResult whose text joins each
        /// error with a newline, for example "A" and "B" become "A\nB". Any other result is cast to
        /// ApiResult, which throws if it is a different type.
        /// </summary>
        private async Task<ApiResult> LoadRefreshDataAsync(RefreshData refreshData) {
            var viewModel = ((MessageWindow)this.GetParentWindow()).GetMessageViewModel();
            var res = await viewModel.RequestCommand(
                CommandManager.MAIL_BROWSER_REFRESH, this, refreshData);

            if (res is ValidationResult validationResult && !validationResult.IsValid) {
                return new ApiResult(ApiResultCode.INVALID_ARGUMENT, string.Join("\n", validationResult.ToErrorMessages()));
            }

            return (ApiResult)res;
        }

        /// <summary>
        /// Same as the plain refresh, but the mode string is passed to the CONTAINS_SECTION
        /// command.
        /// </summary>
        private async Task<ApiResult> LoadRefreshDataModeAsync(RefreshData refreshData, string mode) {
            var viewModel = ((MessageWindow)this.GetParentWindow()).GetMessageViewModel();
            var res = await viewModel.RequestCommand(
                CommandManager.MAIL_BROWSER_REFRESH_CONTAINS_SECTION, this, mode, refreshData);

            if (res is ValidationResult validationResult && !validationResult.IsValid) {
                return new ApiResult(ApiResultCode.INVALID_ARGUMENT, string.Join("\n", validationResult.ToErrorMessages()));
            }

            return (ApiResult)res;
        }

        /// <summary>
        /// Same as the plain refresh, but uses the TOP_SECTION command.
        /// </summary>
        private async Task<ApiResult> ReloadRefreshDataAsync(RefreshData refreshData) {
            var viewModel = ((MessageWindow)this.GetParentWindow()).GetMessageViewModel();
            var res = await viewModel.RequestCommand(
                CommandManager.MAIL_BROWSER_REFRESH_TOP_SECTION, this, refreshData);

            if (res is ValidationResult validationResult && !validationResult.IsValid) {
                return new ApiResult(ApiResultCode.INVALID_ARGUMENT, string.Join("\n", validationResult.ToErrorMessages()));
            }

            return (ApiResult)res;
        }

        #endregion

        #region StatusText

        /// <summary>
        /// Project messages add text only when a ProjectId is set. The choice then depends on
        /// whether the project can be edited and, if it can, whether the message is finished. A
        /// message that is neither a project nor a circulation message yields an empty string.
        /// </summary>
        private string BuildStatusText(MessageBaseVM messageVM) {
            var projectMessage = messageVM as ProjectMessageVM;
            if (projectMessage != null) {
                var text = "";
                int? projectId = projectMessage.ProjectFields.ProjectId;
                if (projectId.HasValue) {
                    if (!projectMessage.MasterFields.CanEditProject()) {
                        text = text + "";
                    }
                    else {
                        text = text + "";
                        if (projectMessage.IsFinished) {
                            text = text + "";
                        }
                        else {
                            text = text + "";
                        }
                    }
                }
                return text;
            }

            var circulationMessage = messageVM as CirculationMessageVM;
            if (circulationMessage == null) {
                return "";
            }

            var status = "";
            // CirculationState values 3, 2 and 1 each have their own branch. Any other value adds
            // nothing at this step.
            if ((int)circulationMessage.CirculationState == 3) {
                status = status + "";
            }
            else if ((int)circulationMessage.CirculationState == 2) {
                status = status + "";
            }
            else if ((int)circulationMessage.CirculationState == 1) {
                status = status + "";
            }

            // An extra part is added when there is no current member, or when that member's email
            // is null or empty.
            CirculationMemberVM member = circulationMessage.Members.CurrentItem;
            var email = member != null ? member.Email : null;
            if (string.IsNullOrEmpty(email)) {
                status = status + "";
            }

            return status;
        }

        #endregion

    }
}
