/*
 * Handles project-mail and circulation-mail actions for the mail message browser: it forwards
 * inserted thread messages through a script callback, opens memo, comment and shared-user activity
 * dialogs, answers calendar invitations, and builds the text shown before forwarding. Several
 * methods cast the incoming MessageBaseVM straight to ProjectMessageVM, so callers must pass
 * project messages to them. Schedule replies read the cardMailInfo field rather than the message
 * itself. The refresh helpers pass RefreshData's project number to the zeMail or circulationMail
 * service and return its ApiResult unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Web;
using LanvaNo.Controls.Mail.Wires;
using LanvaNo.Helpers;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;
using Newtonsoft.Json;
using Ical.Net;
using LanvaNo.Controls.Mail.Wires.Handler;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl
    {
        private void Data_ThreadMessageCollectionChanged(object sender, ThreadMessageCollectionChangedEventArgs e)
        {
            // Events from a sender that is not a RefreshData are ignored. Only MessageBaseVM items
            // are kept, each wrapped in a MessageResponseObj, and the event's Uid is echoed so the
            // receiver can match the batch.
            var data = sender as RefreshData;
            if (data != null)
            {
                Callback<string>(methodNames[1]!, new ThreadMessageInsertResponseObj()
                {
                    Callback = methodNames[1],
                    Data = e.Collection.OfType<MessageBaseVM>().Select(_ => new MessageResponseObj(_)).ToList(),
                    Uid = e.Uid
                });
            }
        }

        internal async Task OpenMemoDialog(MessageBaseVM message)
        {
            // Opens the same dialog as GoToComment but passes false where GoToComment passes true.
            await ShowMemoDialog(message, false).ConfigureAwait(false);
        }

        /// <summary>
        /// 共有ユーザーの操作ログ表示
        /// </summary>
        /// <param name="messageVm"></param>
        internal void ShowSharedUserActivityWindow(MessageBaseVM messageVm)
        {
            // The cast throws InvalidCastException for any message that is not a ProjectMessageVM.
            // ShowDialog blocks until the window closes, and its owner is the window that hosts
            // this control.
            var wb = new SharedUsersActivityWindow((ProjectMessageVM)messageVm)
            {
                Owner = Window.GetWindow(this)
            };
            wb.ShowDialog();
        }

        private void TryUploadProjectMail(MessageBaseVM messageVM)
        {
            // The upload window opens only for project messages whose number classifies as EA. All
            // other messages fall through and nothing happens.
            if (messageVM is ProjectMessageVM projectMessageVM && projectMessageVM.PjNumber.StrToPjNumber()
                    .PjNumberToProjectClassificationType() == ProjectClassificationType.EA)
            {
                ProjectUploadWindowManager.ShowProjectUploadWindow(Locator.Get<ProjectManager>().LastMailData, projectMessageVM.PjNumber, LanvaNo.ViewModel.Project.ProjectTask.ProjectSyncType.PEWAddMessageRecord);
            }
        }

        /// <summary>
        /// プロジェクトメールのコメントに移動する
        /// </summary>
        /// <param name="messageVm"></param>
        internal async Task GoToComment(MessageBaseVM messageVm)
        {
            // メール詳細を表示
            await ShowMemoDialog(messageVm, true).ConfigureAwait(false);
        }

        /// <summary>
        /// コメント登録画面を開く
        /// </summary>
        /// <param name="messageVm"></param>
        internal void CreateNewComment(MessageBaseVM messageVm)
        {
            // The cast runs before dispatching, so a wrong message type fails on the calling
            // thread. Invoke is synchronous, and ContextIdle priority delays the work until
            // higher-priority dispatcher work such as input and rendering has run.
            var projectMessageVM = (ProjectMessageVM)messageVm;
            Dispatcher.Invoke(() =>
            {
                ForwardCreateNewComment(projectMessageVM);
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        internal async Task ReplyScheduleAction(MessageBaseVM message, MailScheduleStatus status)
        {
            // The check uses the cardMailInfo field's calendar, not data read from the message. A
            // missing card or calendar means no reply is sent.
            if (!CanReplyScheduleEvent(message, cardMailInfo?.Calendar))
            {
                return;
            }

            // The pattern match skips the send when the UUID is null.
            if (cardMailInfo?.UUID is string uuid)
            {
                await schedule.SendReplyScheduleEvent(uuid, status, MailCategoryType.Schedule).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// スケジュールメールであること
        /// </summary>
        /// <param name="message"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        private bool CanReplyScheduleEvent(MessageBaseVM message, Ical.Net.Calendar? schedule)
        {
            // A reply is allowed only for a received invitation whose iCalendar method is REQUEST.
            // For example, a message whose MailBox equals its From returns false whatever the
            // calendar holds.
            return IsSentByOwner(message) == false && schedule != null && schedule.Method == ICalConst.Method.REQUEST;
        }

        /// <summary>
        /// 自分で送信したメールかどうかを返す
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsSentByOwner(MessageBaseVM message)
        {
            // The comparison is ordinal, so addresses that differ only in letter case count as not
            // sent by the owner.
            return string.Equals(message.MailBox, message.From, StringComparison.Ordinal);
        }

        internal static MailScheduleStatus ToMailScheduleStatus(string action)
        {
            // Any other action, including null, which matches the discard, throws. For example,
            // the Decline constant maps to Declined.
            return action switch
            {
                ActionConst.Accept => MailScheduleStatus.Accepted,
                ActionConst.Reply => MailScheduleStatus.Replied,
                ActionConst.Decline => MailScheduleStatus.Declined,
                _ => throw new Exception($"Not supported action. action={action}")
            };
        }

        internal static async Task OpenUrl(string url)
        {
            // The method is static, so it finds the owner window through the static
            // dependencyObject instead of an instance.
            await ProcessHelper.OpenFileAsync(url, false, Window.GetWindow(MailMessageBrowserControl.dependencyObject));
        }

        private CardMailInfo? GetCardMailInfo(MessageBaseVM messageVM)
        {
            CardMailInfo result = TAimsCardHandler.GetCardInfo(this, messageVM);
            CardMailInfo result2;
            // A non-null card that is not an invitation is turned into null. A null card stays
            // null, so callers only ever get invitation cards or null.
            if (result != null)
            {
                if (!result.IsInvitationCard())
                {
                    result2 = null;
                    return result2;
                }
            }
            result2 = result;
            return result2;
        }

        private CardType GetCardType(MessageBaseVM messageVM)
        {
            // Only the first card item found for the mail path counts. When there is none, the
            // result is CardType.None.
            ICardItem? cardItem = ZEMailUtil.GetCardItemFromPath(messageVM.MailItemPath).FirstOrDefault();
            CardType result;
            if (cardItem == null)
            {
                result = CardType.None;
            }
            else
            {
                result = cardItem.CardType;
            }
            return result;
        }

        private async Task<ApiResult> CallPjMailDetailBuilder(MailMessageBrowserControl.RefreshData refreshData)
        {
            ApiResult result = await zeMail.RefreshAsync(refreshData.pjNumber, refreshData.mailDataId).ConfigureAwait(false);
            return result;
        }

        private async Task<ApiResult> CallPjMailRenewBuilder(MailMessageBrowserControl.RefreshData refreshData, string mode)
        {
            // Renews across the mailbox list from GetMailBoxList(true), with mode passed through
            // unchanged. The circulation variant below passes null as the mode.
            return await zeMail.RenewMailPatchAsync(refreshData.pjNumber, AppUtil.GetMailBoxList(true), mode).ConfigureAwait(false);
        }

        private async Task<ApiResult> CallCirculationRefreshRenotice(MailMessageBrowserControl.RefreshData refreshData)
        {
            ApiResult result = await circulationMail.RenewMailPatchAsync(refreshData.pjNumber, AppUtil.GetMailBoxList(true), null).ConfigureAwait(false);
            return result;
        }

        private string CheckedForwardTo(MessageBaseVM messageVM)
        {
            // A non-project message goes to the circulation overload through "as". If it is
            // neither type, that overload receives null and returns Err_Message.
            if (!(messageVM is ProjectMessageVM projectMessageVM))
            {
                return CheckedForwardTo(messageVM as CirculationMessageVM);
            }

            string result = Resources.MailVM_CheckedForwardTo_ExDelete;
            // Without ExDeleteLib only the base text is returned. For example, with ExDeleteLib
            // set, an exDelete project number and encryption on, the result is base, then
            // When_exDelete, then When_exDelete_and_Secrecy.
            if (projectMessageVM.ExDeleteLib.HasValue)
            {
                if (!projectMessageVM.PjNumber.IsExDelete())
                {
                    result += Resources.CirclePopupMenuControl_CheckedForwardTo_Other;
                }
                else
                {
                    result += Resources.CirclePopupMenuControl_CheckedForwardTo_When_exDelete;
                    if (!projectMessageVM.IsCryptography)
                    {
                        result += Resources.CirclePopupMenuControl_CheckedForwardTo_When_exDelete_and_nonSecrecy;
                    }
                    else
                    {
                        result += Resources.CirclePopupMenuControl_CheckedForwardTo_When_exDelete_and_Secrecy;
                    }
                }
            }

            return result;
        }

        private string CheckedForwardTo(CirculationMessageVM circulationMessage)
        {
            if (circulationMessage == null)
            {
                return Resources.Err_Message;
            }

            string result = Resources.MailVM_CheckedForwardTo_ExDelete;
            // Kinds other than Renotice and Reply add nothing here.
            if (circulationMessage.CirculationKind == CirculationKind.Renotice)
            {
                result += Resources.MailVM_CheckedForwardTo_Renotice;
            }
            else if (circulationMessage.CirculationKind == CirculationKind.Reply)
            {
                result += Resources.MailVM_CheckedForwardTo_Reply;
            }

            // A missing member list or owner returns the text as built so far. An owner with an
            // empty mailbox adds no owner text either.
            var owner = circulationMessage.MemberListVm?.Owner;
            if (owner == null)
            {
                return result;
            }

            if (!string.IsNullOrEmpty(owner.MailBox))
            {
                result += Resources.CirculationDetail_CheckedForwardTo_Owner;
            }

            return result;
        }
    }
}
