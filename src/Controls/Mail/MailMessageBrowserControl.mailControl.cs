/*
 * Handles requests arriving as ApiParams from the message page. Each handler either resolves a
 * message view model with getMessageVM or parses a request object. It then returns text, raises
 * one of the control's events, calls back into the page with JsCallback, or schedules work with
 * WebUtils.InvokeUIThread. Handlers that schedule work return null right away, so the caller never
 * receives the outcome of that work.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.Controls;
using Jaldevo.Mail;
using LanvaNo.ViewModel;
using Jaldevo.Seal;
using Jaldevo.Web;
using System;
using System.Threading.Tasks;
using System.Web;

namespace LanvaNo.Controls.Mail
{
    partial class MailMessageBrowserControl
    {
        /// <summary>
        /// Returns the HTML-decoded body of the resolved message. It returns null when the message
        /// cannot be resolved or its mailBody is not loaded, so callers must accept a null result.
        /// </summary>
        private ApiResult GetMessageContent(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null)
            {
                var body = messageVM.mailBody;
                return body == null ? null : HttpUtility.HtmlDecode(body.MessageBody);
            }
            return null;
        }

        private async Task<ApiResult> GetMessagePreview(ApiParams param)
        {
            // Waits 300 ms before resolving the message; the wait is unconditional, so every
            // preview request pays it.
            await Task.Delay(300);
            var messageVM = getMessageVM(param);
            string preview = null;
            if (messageVM != null)
            {
                var body = messageVM.mailBody;
                if (body != null)
                    preview = makeMessagePreview(body);
            }
            return preview;
        }

        async Task<ApiResult> ExpandMessage(ApiParams param)
        {
            // Expansion happens in ThreadGroupVM after the same 300 ms wait, and the result is
            // null whether or not a message was found.
            await Task.Delay(300);
            var messageVM = getMessageVM(param);
            if (messageVM != null)
                ThreadGroupVM.ExpandMessage(messageVM);
            return null;
        }

        ApiResult LoadMoreThreadMessages()
        {
            // Reading currentData into a local means the UI-thread lambda loads messages for this
            // snapshot even if currentData changes before it runs.
            var data = currentData;
            if (data != null) WebUtils.InvokeUIThread(this, async () => await ViewModel.LoadMoreThreadMessages(data));
            return null;
        }

        private ApiResult Reply(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            
            // The reply handler runs later on the UI thread; this method does not wait for it and
            // returns null before the reply work completes.
            if (messageVM != null) WebUtils.InvokeUIThread(this, async () => await handleMessageReply(messageVM));
            return null;
        }

        private ApiResult ReplyAll(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, async () => await handleMessageReplyAll(messageVM));
            return null;
        }

        private ApiResult Forward(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, async () => await handleMessageForward(messageVM));
            return null;
        }

        private ApiResult GoToComment(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, () => handleGoToComment(messageVM));
            return null;
        }

        private ApiResult NewComment(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, () => handleNewComment(messageVM));
            return null;
        }

        private ApiResult EditMemo(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, async () => await handleEditMemo(messageVM));
            return null;
        }

        private ApiResult ShowSharedInformation(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            if (messageVM != null) WebUtils.InvokeUIThread(this, () => handleShowSharecdInformation(messageVM));
            return null;
        }

        private ApiResult MoveToRelatedThread(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null invocation.
            var batcher = RequestThreadSwitch;
            if (messageVM != null && batcher != null)
                batcher(this, messageVM);
            return null;
        }

        private ApiResult DropdownMenu(ApiParams param)
        {
            var messageVM = getMessageVM(param);
            var batcher = RequestDropdownMenu;
            if (messageVM != null && batcher != null)
                batcher(this, messageVM);
            return null;
        }

        private ApiResult ShowPopupMenu(ApiParams param)
        {
            // The parsed request object is passed unchanged to the page under the ShowPopupMenu
            // callback name.
            var body = ApiParams.Parse<MessageShowPopupMenuRequestObj>(param);
            JsCallback(JsCallbackNames.ShowPopupMenu, body);
            return null;
        }

        private ApiResult ShowModalImage(ApiParams param)
        {
            var body = ApiParams.Parse<MessageShowModalImageRequestObj>(param);
            JsCallback(JsCallbackNames.ShowModalImage, body);
            return null;
        }

        private ApiResult ClosePopupMenu()
        {
            var batcher = needClosePopupMenu;
            // Listeners of needClosePopupMenu are notified before the page is told to close its
            // menu.
            if (batcher != null) batcher(this, EventArgs.Empty);
            JsCallback(JsCallbackNames.ClosePopupMenu);
            return null;
        }

        private ApiResult ShowCard(ApiParams param)
        {
            var body = ApiParams.Parse<MessageCardRequestObj>(param);
            // A record is built from the current data and the requested csid; with no current
            // data, nothing is shown.
            var vm = currentData == null ? null : ChatThreadRecord.From(currentData, new GoToCommentObj { csid = body.csid });
            if (vm != null) WebUtils.InvokeUIThread(this, () => ViewModel.ShowChatThreadCard(vm));
            return null;
        }

        private ApiResult GoToCardManager(ApiParams param)
        {
            var body = ApiParams.Parse<MessageCardRequestObj>(param);
            // The record only decides whether the dialog opens; the dialog itself receives just
            // body.csid.
            var vm = currentData == null ? null : ChatThreadRecord.From(currentData, new GoToCommentObj { csid = body.csid });
            if (vm != null) WebUtils.InvokeUIThread(this, () => ViewModel.ShowChatThreadManagerDialog(body.csid));
            return null;
        }
    }
}
