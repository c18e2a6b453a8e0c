/*
 * Routes operation requests from the message view's script bridge to handlers on this mail message
 * browser control. RaiseEvent moves every request onto the main window's dispatcher at
 * application-idle priority, picks a handler by operation ID and returns that handler's ApiResult.
 * Most handlers first resolve a message view model from the request parameters. They then either
 * return content directly (body, preview) or queue UI work through Executer.OnUIThread and report
 * success at once, so success often means "scheduled", not "done". Popup, modal-image and card
 * requests instead deserialize a JSON request object and pass it on through property-change
 * notifications, events or the card manager.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Threading.Tasks;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Types;
using MessageVM = LanvaNo.ViewModel;
using LanvaNo.ViewModel;
using System.IO;
using System.Web;
using System.Windows;
using Jaldevo.Web.Api;
using Jaldevo.Api.Mail;
using LanvaNo.Dialog;
using System.Text.Json;
using Jaldevo.Seal.Ansi;
using Ical.Net;
using Ical.Net.Serialization;
using Jaldevo.App.Caching;
using LanvaNo.Model.App;
using LanvaNo.Model.Mail;
using LanvaNo.MessageCore;
using LanvaNo.Controls.Card;
using LanvaNo.Caching;
using Jaldevo.Api.General;
using LanvaNo.StringResource;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using System.Windows.Threading;
using JaldevoApp.Controls;
using LanvaNo.HtmlView;
using LanvaNo.Model.General;
using LanvaNo.Types.Calendar;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : MessageBrowserControl
    {
        /// <summary>
        /// Dispatcher.Invoke with an async delegate runs the delegate on the UI thread up to its
        /// first await and returns the delegate's Task, so the returned task completes only after
        /// awaited handlers such as GetMessagePreview and ExpandMessage finish.
        /// </summary>
        public override Task<ApiResult> RaiseEvent(ApiParams param)
        {
            return MainWindow.Instance.Dispatcher.Invoke(async () =>
            {
                switch (param.OperationID)
                {
                    case ScriptOperationString.GetMessageContent:
                        return GetMessageContent(param);
                    case ScriptOperationString.GetMessagePreview:
                        return await GetMessagePreview(param);
                    case ScriptOperationString.ExpandMessage:
                        return await ExpandMessage(param);
                    case ScriptOperationString.LoadMoreThreadMessages:
                        return LoadMoreThreadMessages();
                    case ScriptOperationString.Reply:
                        return Reply(param);
                    case ScriptOperationString.ReplyAll:
                        return ReplyAll(param);
                    case ScriptOperationString.Forward:
                        return Forward(param);
                    case ScriptOperationString.GoToComment:
                        return GoToComment(param);
                    case ScriptOperationString.NewComment:
                        return NewComment(param);
                    case ScriptOperationString.EditMemo:
                        return EditMemo(param);
                    case ScriptOperationString.ShowSharedInformation:
                        return ShowSharedInformation(param);
                    case ScriptOperationString.MoveToRelatedThread:
                        return MoveToRelatedThread(param);
                    case ScriptOperationString.DropdownMenu:
                        return DropdownMenu(param);
                    case ScriptOperationString.ShowPopupMenu:
                        return ShowPopupMenu(param);
                    case ScriptOperationString.ShowModalImage:
                        return ShowModalImage(param);
                    case ScriptOperationString.ClosePopupMenu:
                        return ClosePopupMenu();
                    case ScriptOperationString.ShowCard:
                        return ShowCard(param);
                    case ScriptOperationString.GoToCardManager:
                        return GoToCardManager(param);
                    case ScriptOperationString.CreateTonnageCard:
                        return CreateTonnageCard(param);
                    default:
                        break;
                }
                // Operation IDs not handled above produce a null result rather than a failure, so
                // callers must handle null.
                return null;
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The "as MailMessageVM" cast means a message that is not a mail message, like a missing
        /// message or body, yields a successful result with null content.
        /// </summary>
        private ApiResult GetMessageContent(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param) as MailMessageVM;
            if (msgVM == null)
            {
                return ApiResultCreator.Success(null);
            }
            var body = msgVM.Model.Body;
            if (body == null)
            {
                return ApiResultCreator.Success(null);
            }
            // Only URLs of UrlType.File are passed to the changer, so the returned HTML is the
            // stored body with just those URLs rewritten.
            var urlChanger = new FileUrlChanger(null, new UrlType[] { UrlType.File });
            var result = urlChanger.ChangeContent(body.Content);
            return ApiResultCreator.Success(result);
        }

        /// <summary>
        /// Returns either an img tag for the message's preview content id or rendered HTML-only
        /// preview markup; only a null outcome from the body path turns into a FileNotFound
        /// failure.
        /// </summary>
        private async Task<ApiResult> GetMessagePreview(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM == null) return ApiResultCreator.Success(null);
#pragma warning disable CS0168
            // PreviewCid is stored as base64, and a cid whose decoded bytes equal the UTF-8 bytes
            // of this marker means "no preview id". For example, a cid that decodes to "Not Found"
            // skips the cache lookups and goes to body rendering.
            const string CONTENT_ID_NOT_FOUND = "Not Found";
#pragma warning restore CS0168
            var cidBytes = Encoding.UTF8.GetBytes(CONTENT_ID_NOT_FOUND);

            var mailProvider = msgVM.AccountVM.Provider;
            var msgId = msgVM.Model.InternetMessageID;
            var cid = string.Empty;
            cid = msgVM.Model.PreviewCid;

            string content = null;
            // A non-blank cid must be valid base64, because Convert.FromBase64String throws on
            // anything else before the marker comparison runs.
            if (!string.IsNullOrWhiteSpace(cid) && !CryptoUtils.ArrayEquals(Convert.FromBase64String(cid), cidBytes))
            {
                // The image cache is consulted first; a hit points the img tag at the locally
                // downloaded file path instead of an email: URL.
                var imageResult = await ImageCacheManager.Instance.GetImageCacheOrNullAsync(cid);
                if (imageResult != null)
                {
                    content = $"<img src=\"{imageResult.DownloadPath}\"/>";
                }
                else
                {
                    var emailResult = await ImageCacheManager.Instance.GetEmailCacheOrNullAsync(cid);
                    if (emailResult != null)
                    {
                        content = $"<img src=\"email:/{cid}\"/>";
                    }
                    else
                    {
                        content = $"<img src=\"email:/{cid}\"/>";
                    }
                }
            }
            else
            {
                // A blank or marker cid means the preview is rendered from the message body via
                // the local function below.
                content = await GetMessagePreviewContent(mailProvider, msgId);
            }

            if (content == null)
            {
                // The error carries the provider so the failure can be tied to the account that
                // was asked.
                return ApiResultCreator.Failure(new JaldevoError(NetMailErrorCode.FileNotFound, "", mailProvider));
            }

            return ApiResultCreator.Success(content);

            // The local function captures cid, cidBytes and msgVM from the enclosing method, so
            // the option is set up with the same id and marker used above.
            async Task<string> GetMessagePreviewContent(IMailProvider provider, string messageId)
            {
                var retainContentOption = new RetainRelatedContentHtmlOption();

                // The option must be configured before Get, because it is passed in as the HTML
                // option that shapes how related content URLs are handled during retrieval.
                retainContentOption.ContentUrlProcessor(cid, ImageCacheManager.DOWNLOAD_DIR, cidBytes, ImageCacheManager.Instance);

                var result = await msgVM.VisibleBody.Contents.Get(
                    isPreview: true, kind: MailBodyKind.HtmlOnly, htmlOption: retainContentOption);

                if (result != null)
                {
                    var bodyContent = result.Content;
                    // When the option reports inner content, the body is wrapped in a div with id
                    // xsscope; otherwise it is returned as is.
                    if (retainContentOption.IncludeInnerContent)
                    {
                        return $@"<div id=""xsscope"">{bodyContent}</div>";
                    }
                    else
                    {
                        return bodyContent;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Records the request's cid against the message's folder in the cache before expanding, so
        /// the expand step can find it; a missing or non-string "cid" parameter arrives as null.
        /// </summary>
        private async Task<ApiResult> ExpandMessage(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                var cid = param["cid"] as string;
                ImageCacheManager.Instance.AddOrUpdateEmailAttachment(cid, msgVM.FolderId);
                await ViewerManager.Instance.ExpandBody(this, msgVM, cid);
            }

            // Success is returned even when no message view model was found.
            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Takes no parameters; without current data or a mail tab it does nothing but still
        /// reports success.
        /// </summary>
        private ApiResult LoadMoreThreadMessages()
        {
            if (currentData?.MailTabVM != null)
            {
                // Loading is queued on the UI thread, so this returns before the next messages
                // have been fetched.
                Executer.OnUIThread(this, new Func<Task>(currentData.MailTabVM.MessageListVM.OnDemandLoadNextMessages));
            }
            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Reply, ReplyAll and Forward share one pattern and differ only in the MailMsgOp passed to
        /// BeginMsgOpAsync; the operation runs later on the UI thread.
        /// </summary>
        private ApiResult Reply(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Func<Task>(() => MailMsgManager.Instance.BeginMsgOpAsync(new MsgOpInData(msgVM, MailMsgOp.Reply))));
            }

            return ApiResultCreator.Success();
        }

        private ApiResult ReplyAll(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Func<Task>(() =>
                    MailMsgManager.Instance.BeginMsgOpAsync(new MsgOpInData(msgVM, MailMsgOp.ReplyAll))));
            }
            return ApiResultCreator.Success();
        }

        private ApiResult Forward(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Func<Task>(() =>
                    MailMsgManager.Instance.BeginMsgOpAsync(new MsgOpInData(msgVM, MailMsgOp.Forward))));
            }
            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Shows the memo editor for the message, reusing the window registered for this message
        /// (with a null second key) if there is one, else creating, showing, focusing and
        /// registering a new one.
        /// </summary>
        private ApiResult GoToComment(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Func<Task>(async () =>
                {

#pragma warning disable CS4014
                    // The InvokeAsync result is not awaited; CS4014 is suppressed because the
                    // window work is left to run on the dispatcher on its own.
                    MainWindow.Instance.Dispatcher.InvokeAsync(() =>
                    {
                        var win = MemoEditorWindow.GetCurrentInstance(msgVM, null);
                        if (win == null)
                        {
                            win = new MemoEditorWindow(msgVM, null);
                            win.Show();
                            win.Focus();
                            // Registration after Show lets a later GoToComment or EditMemo call
                            // find this window and focus it instead of opening a second one.
                            MemoEditorWindow.SetCurrentInstance(msgVM, null, win);
                        }
                        else
                        {
                            win.Focus();
                        }
                    });
#pragma warning restore CS4014
                }));
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Unlike GoToComment and EditMemo, this opens a new memo editor on every call and does not
        /// register it with SetCurrentInstance.
        /// </summary>
        private ApiResult NewComment(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Action(() =>
                {
                    var win = new MemoEditorWindow(msgVM, null);
                    // This local named MainWindow is Application.Current.MainWindow, not the
                    // MainWindow.Instance used elsewhere in the file.
                    Window MainWindow = Application.Current.MainWindow;
                    if (MainWindow.WindowState != WindowState.Minimized)
                    {
                        win.Owner = MainWindow;
                    }
                    else
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    win.Show();
                }));
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Same lookup-or-create flow as GoToComment, keyed by the message view model and null.
        /// </summary>
        private ApiResult EditMemo(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Func<Task>(async () =>
                {
#pragma warning disable CS4014
                    MainWindow.Instance.Dispatcher.InvokeAsync(() =>
                    {
                        var win = MemoEditorWindow.GetCurrentInstance(msgVM, null);
                        if (win == null)
                        {
                            win = new MemoEditorWindow(msgVM, null);
                            win.Show();
                            win.Focus();
                            MemoEditorWindow.SetCurrentInstance(msgVM, null, win);
                        }
                        else
                        {
                            win.Focus();
                        }
                    });
#pragma warning restore CS4014
                }));
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Selects a shared folder in the folder tree; providers that are not MailProvider leave
        /// the selection unchanged.
        /// </summary>
        private ApiResult ShowSharedInformation(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                Executer.OnUIThread(this, new Action(() =>
                {
                    MailSubFolderVM sharedFolder = null;
                    var mailProvider = msgVM.AccountVM.Provider as MailProvider;
                    if (mailProvider != null)
                    {
                        IMessageFolderVM folder = msgVM.Folder;
                        // For a sender folder whose name marks it as a sent box, the shared child
                        // folder is looked up by the message's InternetMessageID; otherwise the
                        // shared inbox itself is selected.
                        if (folder.IsMailSender && MailProvider.IsSentbox(folder.Name))
                        {
                            sharedFolder = mailProvider.SharedInboxVM.Folders.FindVMOrNull(msgVM.Model.InternetMessageID);
                        }
                        else
                        {
                            sharedFolder = mailProvider.SharedInboxVM;
                        }
                        // FindVMOrNull may find nothing, in which case no folder is selected.
                        if (sharedFolder != null)
                        {
                            sharedFolder.IsTreeSelected = true;
                        }
                    }
                }));
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Asks listeners to open the message's thread window by raising OpenThreadWindowRequested
        /// with the message view model.
        /// </summary>
        private ApiResult MoveToRelatedThread(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                // The delegate is copied to a local first so that an unsubscribe between the null
                // check and the raise cannot leave a null delegate to call.
                var handlers = OpenThreadWindowRequested;
                if (handlers != null)
                {
                    EventUtils.RaiseEvent(handlers, this, msgVM);
                }
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Same pattern as MoveToRelatedThread, raising RequestOpenDropdownMenu for the message.
        /// </summary>
        private ApiResult DropdownMenu(ApiParams param)
        {
            var msgVM = GetMessageVMFromParam(param);
            if (msgVM != null)
            {
                var handlers = RequestOpenDropdownMenu;
                if (handlers != null)
                {
                    EventUtils.RaiseEvent(handlers, this, msgVM);
                }
            }

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// No message lookup happens here; the deserialized request is published as a property
        /// change named "ShowPopupMenu", and listeners tell requests apart by that name.
        /// </summary>
        private ApiResult ShowPopupMenu(ApiParams param)
        {
            MessageShowPopupMenuRequestObj obj = JsonHelper.FromJson<MessageShowPopupMenuRequestObj>(param.JsonObject);

            RaiseProperityChanged(nameof(ShowPopupMenu), obj);

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Publishes the deserialized image request under the name "ShowModalImage" for listeners
        /// to open the modal view.
        /// </summary>
        private ApiResult ShowModalImage(ApiParams param)
        {
            MessageShowModalImageRequestObj obj = JsonHelper.FromJson<MessageShowModalImageRequestObj>(param.JsonObject);

            RaiseProperityChanged(nameof(ShowModalImage), obj);

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Closing is signalled two ways, first through the ClosePopupMenuRequested event and then
        /// through a "ClosePopupMenu" property change with a null value.
        /// </summary>
        private ApiResult ClosePopupMenu()
        {
            EventHandler handler = ClosePopupMenuRequested;
            if (handler != null)
            {
                EventUtils.RaiseEvent(handler, this, EventArgs.Empty);
            }
            RaiseProperityChanged(nameof(ClosePopupMenu), null);

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// SearchMessage resolves the message named in the JSON request; if none is found the call
        /// still reports success without navigating.
        /// </summary>
        private ApiResult ShowCard(ApiParams param)
        {
            MessageCardRequestObj body;
            MessageBaseVM messageVM;

            body = JsonHelper.FromJson<MessageCardRequestObj>(param.JsonObject);
            messageVM = SearchMessage(body);

            if (messageVM is null)
            {
                return ApiResultCreator.Success();
            }

            Executer.OnUIThread(this, new Action(() =>
            {
                // The task from NavigateToCard is discarded, so navigation errors are not reported
                // back in this result.
                _ = CardManager.Instance.NavigateToCard(messageVM);
            }));

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Same lookup as ShowCard, but opens the card manager window for the found message.
        /// </summary>
        private ApiResult GoToCardManager(ApiParams param)
        {
            MessageCardRequestObj body;
            MessageBaseVM messageVM;

            body = JsonHelper.FromJson<MessageCardRequestObj>(param.JsonObject);
            messageVM = SearchMessage(body);

            if (messageVM is null)
            {
                return ApiResultCreator.Success();
            }

            Executer.OnUIThread(this, new Action(() =>
            {
                _ = CardManager.Instance.OpenCardManagerWindow(messageVM);
            }));

            return ApiResultCreator.Success();
        }

        /// <summary>
        /// Creates a card only when BodyCached returns true; set is passed by ref, so
        /// CreateCardByCode receives whatever value BodyCached leaves in it.
        /// </summary>
        private ApiResult CreateTonnageCard(ApiParams param)
        {
            var set = GetParam(param);
            if (BodyCached(ref set))
            {
                Executer.OnUIThread(this, new Func<Task>(async () =>
                {
                    // The CreateCardByCode task is discarded and the lambda awaits only a
                    // completed task, so the caller gets success before card creation completes.
                    _ = CardManager.Instance.CreateCardByCode(set);

                    await Task.CompletedTask;
                }));
            }

            return ApiResultCreator.Success();
        }
    }
}
