/*
 * Handles requests that the embedded web page sends to the mail message viewer. Each handler
 * deserializes its ApiParams into a request object, resolves the target message against the shared
 * currentData snapshot, and passes the work to an engine. Every handler returns ApiResult.OK
 * whether or not a message or attachment was found, and the work itself is scheduled through
 * RunUserAction or RunUIAction. The attachment handlers share one sequence: log the click, check
 * permission, set the safe-mode link, do the file step, then log completion. The body actions
 * (copy, image, link) use cachedMaliMessageVm rather than a message looked up from the request.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.App.Controls;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System.Windows.Interop;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;


namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        /// <summary>
        /// Shows tonnage card creation for the message named in the request, passing the request's
        /// Text as the card arguments. Nothing is scheduled if the message can't be resolved.
        /// </summary>
        private ApiResult CreateTonnageCard(ApiParams param)
        {
            var set = FindCreateCardSet(param);
            if (set != null)
            {
                // RunUserAction tries to write a migration event before it invokes this action.
                RunUserAction(async () =>
                {
                    MailMessageBrowserCardEngine.ShowCreateTonnageCard(set.Value.MessageVM, set.Value.CardArgsJson, this);
                });
            }

            return ApiResult.OK;
        }


        /// <summary>
        /// Same flow as CreateTonnageCard, but it calls the cargo card engine method.
        /// </summary>
        private ApiResult CreateCargoCard(ApiParams param)
        {
            var set = FindCreateCardSet(param);
            if (set != null)
            {
                RunUserAction(async () =>
                {
                    MailMessageBrowserCardEngine.ShowCreateCardCargo(set.Value.MessageVM, set.Value.CardArgsJson, this);
                });
            }

            return ApiResult.OK;
        }


        // Tc카드 표시
        private ApiResult CreateTcCard(ApiParams param)
        {
            // Same flow as CreateTonnageCard, but it calls ShowCreateTcCard.
            var set = FindCreateCardSet(param);
            if (set != null)
            {
                RunUserAction(async () =>
                {
                    MailMessageBrowserCardEngine.ShowCreateTcCard(set.Value.MessageVM, set.Value.CardArgsJson, this);
                });
            }

            return ApiResult.OK;
        }


        /// <summary>
        /// Pairs the resolved message with the request's Text, which the card engines receive as
        /// card arguments JSON. Returns default, which is null for this nullable tuple, when there
        /// is no current data or no matching message.
        /// </summary>
        private (MessageBaseVM MessageVM, string CardArgsJson)? FindCreateCardSet(ApiParams param)
        {
            var paramObj = param.Deserialize<MessageCreateCardRequestObj>();
            // Reading the field into a local once means the null check and the lookup see the same
            // object.
            var currentData = this.currentData;
            if (currentData != null)
            {
                var messageVM = FindMessageVM(currentData, paramObj);
                if (messageVM != null)
                {
                    return (messageVM, paramObj.Text);
                }
            }
            return default;
        }

        
        /// <summary>
        /// Status parsing ignores letter case. A status that doesn't parse, or that parses to None,
        /// goes to the else branch. So does a found message that isn't a MailMessageVM, which then
        /// opens the reschedule page instead of sending an answer.
        /// </summary>
        private ApiResult ReplySchedule(ApiParams param)
        {
            var request = param.Deserialize<MessageReplyScheduleRequestObj>();

            var currentData = this.currentData;
            // With no current data, replyMessageVM is null and neither branch runs.
            var replyMessageVM = currentData != null ? FindMessageVM(currentData, request) : null;
            // An answer (accepted, tentative, declined) goes to the organizer through .ScheduleReply's
            // ReplyScheduleAsync; any other request asks for another time.
            if (replyMessageVM is MailMessageVM mail && Enum.TryParse(request.Status, true, out ScheduleReplyStatus status) && status != ScheduleReplyStatus.None)
            {
                RunUserAction(() => ReplyScheduleAsync(mail, status));
            }
            else if (replyMessageVM != null)
            {
                RunUserAction(async () =>
                {
                    var engine = BlazorEngineFactory.Create<IMessageBlazorEngine>();
                    // A new engine and receiver are created for each request. The page opens with
                    // the Messenger reschedule type, this control's visit id and the found
                    // message's Message.
                    var receiver = new ReScheduleMovePageReceiver(this.ApiBridge, false);
                    await engine.ReSchedule.MovePageAsync(ReScheduleType.Messenger, Visit.GetId(this), replyMessageVM.Message, receiver);
                });
            }

            return ApiResult.OK;
        }

        
        // 첨부파일 열기
        private ApiResult OpenAttachment(ApiParams param)
        {
            // Opens the attachment at the request's index with the default handler. Once the scan
            // permission check passes, the attachment is written to a temporary file and that file
            // is opened.
            const string activityTitle = "첨부파일 열기";
            // Passed to the permission check as its logging flag.
            const bool useLog = true;

            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet != null)
            {
                RunUserAction(async () =>
                {
                    var messageVM = attachmentSet.Value.Item1;
                    var attachment = attachmentSet.Value.Item2;

                    // The code treats a null logger as no logging. The logger is fetched again
                    // before the Done entry instead of being reused.
                    var log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Click");
                    }

                    // ACL 체크
                    if (!AttachmentLogicEngine.IsAllowScanAttachment(messageVM.MessageCommon, projectUseVersion, useLog))
                    {
                        var writeLog = ExceptionUtil.TryGetLogger();
                        writeLog?.Debug($"[{activityTitle}.AttachmentLogicEngine.IsAllowScanAttachment()] false - 진행불가, ID=[{Visit.GetId(this)}] SID=[{messageVM.GetHappenNo()}]");
                        return;
                    }

                    // Reached only after the permission check passes; a denied request returns
                    // before the safe-mode link is set or any temp file is created.
                    MessageVMEngine.SetAutoSafeModeLink(Visit.GetId(this), messageVM.MailMessageVM);

                    var job = new MessageAttachmentNativeEngine();

                    // If srcFile comes back null, nothing is opened but Done is still logged.
                    var tempPath = await job.CreateTempAttachment(attachment);

                    // 첨부파일 정보를 임시폴더에 생성 하고 리턴[짧은 파일명도 포함]
                    if (tempPath.srcFile != null)
                    {
                        NativeUIEngine.OpenFile(tempPath.srcFile);
                    }

                    log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Done");
                    }
                });
            }

            return ApiResult.OK;
        }


        /// <summary>
        /// Same steps as OpenAttachment, but the temporary file is handed to ShellExecuteAs instead
        /// of OpenFile.
        /// </summary>
        private ApiResult OpenAttachmentWith(ApiParams param)
        {
            const string activityTitle = "첨부파일 다른 프로그램으로 열기";
            const bool useLog = true;

            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet != null)
            {
                RunUserAction(async () =>
                {
                    var messageVM = attachmentSet.Value.Item1;
                    var attachment = attachmentSet.Value.Item2;

                    var log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Click");
                    }

                    // ACL 체크
                    if (!AttachmentLogicEngine.IsAllowScanAttachment(messageVM.MessageCommon, projectUseVersion, useLog))
                    {
                        var writeLog = ExceptionUtil.TryGetLogger();
                        writeLog?.Debug($"[{activityTitle}.AttachmentLogicEngine.IsAllowScanAttachment()] false - 진행불가, ID=[{Visit.GetId(this)}] SID=[{messageVM.GetHappenNo()}]");
                        return;
                    }

                    MessageVMEngine.SetAutoSafeModeLink(Visit.GetId(this), messageVM.MailMessageVM);

                    var job = new MessageAttachmentNativeEngine();

                    var tempPath = await job.CreateTempAttachment(attachment);

                    // 첨부파일 정보를 임시폴더에 생성 하고 리턴[짧은 파일명도 포함]
                    if (tempPath.srcFile != null)
                    {
                        NativeUIEngine.ShellExecuteAs(tempPath.srcFile);
                    }

                    log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Done");
                    }
                });
            }

            return ApiResult.OK;
        }
        

        // 첨부파일 다른이름으로 저장 (저장경로 팝업 띄워서)
        private ApiResult SaveAttachment(ApiParams param)
        {
            // Differs from the open handlers in two ways: it checks the save-as permission instead
            // of the scan permission, and it runs through RunUIAction with a synchronous body.
            // MessageAttachmentSaveAsEngine.RunEx receives this control and the attachment, with
            // no temporary file created here.
            const string activityTitle = "첨부파일 다른이름으로 저장";
            const bool useLog = true;

            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet != null)
            {
                RunUIAction(() =>
                {
                    var messageVM = attachmentSet.Value.Item1;
                    var attachment = attachmentSet.Value.Item2;

                    var log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Click");
                    }

                    // ACL 체크
                    var isValid = AttachmentLogicEngine.IsAllowSaveAttachmentAs(messageVM.MessageCommon, projectUseVersion, useLog);
                    if (!isValid)
                    {
                        var writeLog = ExceptionUtil.TryGetLogger();
                        writeLog?.Debug($"[{activityTitle}.AttachmentLogicEngine.IsAllowSaveAttachmentAs()] false - 진행불가, ID=[{Visit.GetId(this)}] SID=[{messageVM.GetHappenNo()}]");
                        return;
                    }

                    MessageVMEngine.SetAutoSafeModeLink(Visit.GetId(this), messageVM.MailMessageVM);

                    var job = new MessageAttachmentSaveAsEngine();
                    job.RunEx(this, attachment);

                    log = ExceptionUtil.TryGetLogger();

                    if (log != null)
                    {
                        log.Debug($"[{activityTitle}] Done");
                    }
                });
            }

            return ApiResult.OK;
        }


        /// <summary>
        /// Resolves the message, then picks the attachment at the request's Index.
        /// ElementAtOrDefault returns null for a negative or too-large index, so for example Index
        /// 3 on a message with two attachments returns null instead of throwing. A missing body or
        /// attachment list also gives null.
        /// </summary>
        private (MessageBaseVM MessageVM, MailAttachment Attachment)? FindAttachmentSet(ApiParams param)
        {
            var paramObj = param.Deserialize<MessageAttachmentRequestObj>();
            var currentData = this.currentData;
            if (currentData != null)
            {
                var messageVM = FindMessageVM(currentData, paramObj);
                if (messageVM != null)
                {
                    var body = messageVM.GetMailMessageBody();
                    var list = body?.Attachments;
                    if (list != null)
                    {
                        // Element order follows the body's Attachments list, so the page's index
                        // must count in that same order.
                        var attachment = list.ElementAtOrDefault(paramObj.Index);
                        if (attachment != null)
                        {
                            return (messageVM, attachment);
                        }
                    }
                }
            }
            return default;
        }


        /// <summary>
        /// Writes the attachment to a temporary file and returns only its source file path, which
        /// may be null.
        /// </summary>
        private static async Task<string?> SaveAttachmentToTempFile(MailAttachment attachment)
        {
            var job = new MessageAttachmentNativeEngine();

            // 첨부파일 정보를 임시폴더에 생성 하고 리턴 
            var tempPath = await job.CreateTempAttachment(attachment);

            return tempPath.srcFile;
        }


        // 본문에서...복사
        private ApiResult CopyText(ApiParams param)
        {
            // The request text only gates the copy. Blank or whitespace text does nothing;
            // otherwise the cached message's MailMessageVM is passed to CopyEx, and the text
            // itself is not passed on.
            var body = param.Deserialize<MessageCopyTextRequestObj>();
            RunUIAction(() =>
            {
                if (!string.IsNullOrWhiteSpace(body.Text))
                {
                    // The cached message is read when the UI action runs, so a cache that is null
                    // by then skips the copy.
                    if(cachedMaliMessageVm != null)
                    {
                        MessageViewer.MailMessageEngine.CopyEx(this, cachedMaliMessageVm.MailMessageVM);
                    }
                }
            });

            return ApiResult.OK;
        }


        // 본문에서 이미지 열기
        private ApiResult SaveImageAs(ApiParams param)
        {
            // Src is used only in the log entry. The action calls ChangeSafeModeWithOpenEx with
            // the cached message's MessageCommon, and does nothing beyond logging if no message is
            // cached.
            var body = param.Deserialize<MessageSaveImageRequestObj>();

            RunUIAction(() =>
            {
                var log = ExceptionUtil.TryGetLogger();
                if (log != null)
                {
                    log.Debug($"[본문 이미지 열기] Click - {body.Src}");
                }

                if (this.cachedMaliMessageVm != null)
                {
                    MessageViewer.MailMessageEngine.ChangeSafeModeWithOpenEx(this, this.cachedMaliMessageVm.MessageCommon);
                }
            });

            return ApiResult.OK;
        }

        // 본문 링크 열기
        private ApiResult OpenLink(ApiParams param)
        {
            // Blank URLs are filtered out before scheduling, so RunUserAction and its migration
            // event run only for a non-blank URL.
            var body = param.Deserialize<MessageOpenLinkRequestObj>();
            var linkUrl = body.Url;
            if (!string.IsNullOrWhiteSpace(linkUrl))
            {
                RunUserAction(async () =>
                {
                    // The cache is checked when the action runs, not when the request arrived.
                    if (this.cachedMaliMessageVm != null)
                    {
                        MessageViewer.MailMessageEngine.OpenLinkEx(this, cachedMaliMessageVm.MessageCommon, linkUrl);
                    }
                });
            }

            return ApiResult.OK;
        }


        // 에러 상태에서 다시 보여주기
        private ApiResult ReloadFromError()
        {
            // Does nothing if no reload callback is set.
            reloadFromError?.Invoke();
            return ApiResult.OK;
        }

        /// <summary>
        /// Starts a print preview only when current data exists and IsPrintingTarget accepts it.
        /// </summary>
        private ApiResult PrintReady()
        {
            var currentData = this.currentData;
            if (currentData != null)
            {
                if (MailMessageBrowserModelLogicEngine.IsPrintingTarget(currentData))
                {
                    // HwpViewer is passed only when isEzPaint is set; otherwise the last argument
                    // is null.
                    MailMessagePrintEngine.RunPrintPreview(currentData.messageVM.GetSuccessMessage(), false, null, isEzPaint ? HwpViewer : null);
                }
            }

            return ApiResult.OK;
        }

        private ApiResult PrintCompleted()
        {
            // Raised with this control as sender and empty event args when the page reports that
            // printing finished.
            PrintDialogClosed?.Invoke(this, EventArgs.Empty);
            return ApiResult.OK;
        }


        // 메시지 찾기
        private MessageBaseVM? FindMessageVM(ApiParams param)
        {
            // Overload for requests that carry only a message id; returns null when there is no
            // current data.
            var paramObj = param.Deserialize<MessageIdRequestObj>();
            var currentData = this.currentData;
            if (currentData != null)
            {
                return FindMessageVM(currentData, paramObj);
            }
            return null;
        }

        /// <summary>
        /// Callers can't await this async void method, so each API handler returns ApiResult.OK
        /// without waiting for the action. The migration event write is attempted before the action
        /// is handed to InvokeUserAction.
        /// </summary>
        private async void RunUserAction(Func<Task> action)
        {
            LogMigrationEventWriteProc.TryWriteEvent(this);

            await InvokeUserAction(action);
        }
    }
}
