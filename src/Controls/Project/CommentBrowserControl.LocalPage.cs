/*
 * Hosts a web page that shows a project comment and its replies, and answers the calls the page
 * makes back into the app. ShowComment and ClearComment swap the displayed view model, and the
 * page is re-rendered whenever that view model raises Updated. Page calls enter through RunWebApi,
 * which moves to the UI thread and routes on a key built from the request name and two parts. The
 * handlers read a JSON body, work through the view model (drafts, attachments, saving, deleting)
 * and return an ApiResult. Scroll positions are kept per comment ID in a static dictionary and
 * handed back to the page when it asks for the comment context.
 */
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using LanvaNo.Consts;
using LanvaNo.Requests.Project;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.CommentBrowserVM;
using LanvaNo.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// 코멘트 브라우저 컨트롤
    /// </summary>
    public class CommentBrowserControl : BrowserControl
    {
        /// <summary>
        /// 코멘트 VM
        /// </summary>
        public ProjectCommentVM CommentVM => viewModel;

        /// <summary>
        /// 삭제버튼을 클릭했을 때 발생
        /// </summary>
        public event EventHandler<ProjectCommentVM> DeleteButtonClick;

        /// <summary>
        /// 코멘트를 저장했을 때 발생
        /// </summary>
        public event EventHandler<ProjectComment> CommentSaved;

        /// <summary>
        /// HTML 이름
        /// </summary>
        protected override string HtmlName => nameof(CommentBrowserControl);

        /// <summary>
        /// 화면 줌 비율
        /// </summary>
        public double ZoomFactor => WebView.ZoomFactor;

        /// <summary>
        /// 화면 줌 비율이 바뀔 때 발생
        /// </summary>
        public event EventHandler ZoomFactorChanged
        {
            // The event is forwarded straight to the WebView, so handlers attach to the browser's
            // own zoom event and are called with the WebView as sender.
            add => WebView.ZoomFactorChanged += value;
            remove => WebView.ZoomFactorChanged -= value;
        }

        // 댓글별 스크롤바 위치를 저장하는 Dictionary
        static Dictionary<int, double> scrollTopDic = new();

        /// <summary>
        /// 코멘트를 표시합니다.
        /// </summary>
        /// <param name="commentVM"></param>
        public void ShowComment(ProjectCommentVM commentVM) => ChangeCommentVM(commentVM);

        /// <summary>
        /// 표시 중인 코멘트를 지웁니다.
        /// </summary>
        public void ClearComment() => ChangeCommentVM();

        /// <summary>
        /// Called with no argument, this clears the display; the Updated handler moves from the old
        /// view model to the new one before the page is invalidated.
        /// </summary>
        void ChangeCommentVM(ProjectCommentVM commentVM = null)
        {
            // 이전 코멘트가 지워질 때 Updated 이벤트 제거
            var oldComment = CommentVM;
            // Detaching from the outgoing view model stops a comment that is no longer shown from
            // invalidating this control.
            if (oldComment != null)
                oldComment.Updated -= new EventHandler(CommentVM_Updated);

            // CommentVM reads this field, so every handler below works against the view model set
            // here.
            viewModel = commentVM;

            // 코멘트가 표시되면 Updated 이벤트 발생 시 트리거 생성
            if (commentVM != null)
            {
                // Removing before adding keeps exactly one subscription when the same view model
                // is shown twice in a row; delegate removal matches on target and method, so a new
                // EventHandler instance still finds the existing one.
                commentVM.Updated -= new EventHandler(CommentVM_Updated);
                commentVM.Updated += new EventHandler(CommentVM_Updated);
            }

            // Invalidate runs for both a new comment and a clear, so the page is rebuilt either
            // way.
            Invalidate();
        }

        /// <summary>
        /// Any change on the displayed view model re-renders the whole page, which then asks for
        /// fresh data through the getcomment request.
        /// </summary>
        private void CommentVM_Updated(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// 이미지 상세 보기 창 닫기
        /// </summary>
        public void CloseImageDialog()
        {
            // The "/image" fragment addresses the image view of the page, and the script calls
            // Close on the page's CommentBrowserControl object.
            string url = string.Format("{0}#{1}", BuildPageUrl(), "/image");
            Uri uri = new($"{SiteUrl.RootUrl}Controls/Project/{url}");
            _ = WebView.BrowserControlEvalute(uri, string.Format("{0}.Close()", nameof(CommentBrowserControl)));
        }

        /// <summary>
        /// 화면을 새로 고침 합니다.
        /// </summary>
        public void Refresh()
        {
            // The "/refresh" fragment makes the page reload its state; the query is rebuilt, so
            // the dark flag follows the current theme.
            string url = string.Format("{0}#{1}", BuildPageUrl(), "/refresh");
            WebView.Navigate(new Uri(string.Format("{0}{1}{2}", SiteUrl.RootUrl, HtmlPath, url)));
        }

        /// <summary>
        /// 줌 비율을 지정합니다.
        /// </summary>
        /// <param name="factor"></param>
        public void SetZoomFactor(double factor) => WebView.ZoomFactor = factor;

        // 기본 주소를 만듭니다.
        private string BuildPageUrl()
        {
            // TrimEnd drops any trailing '&' from the joined parameters before they are placed
            // after '?' and behind HtmlName.
            string urlParams = $"?{Concat(GetUrlParams()).TrimEnd('&')}";
            return string.Format("{0}/{1}", HtmlName, urlParams);
        }

        // URL 파라미터를 만듭니다.
        private Dictionary<string, string> GetUrlParams()
        {
            var param = new Dictionary<string, string>();
            // "dark" is the only parameter: "1" under a dark UI theme, "0" otherwise.
            param.Add("dark", Resources.IsDarkUITheme() ? "1" : "0");
            return param;
        }

        /// <summary>
        /// 초기화
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Paired with the removal in OnUnload so the handler is not attached again after each
            // reload.
            WebView.NavigationStarting += BrowserControl_NavigationStarting;
            // The starting zoom is read from the user's saved settings.
            WebView.ZoomFactor = MainSetting.User.ReleaseNotesZoomFactor;
        }

        /// <summary>
        /// 언로드
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();

            WebView.NavigationStarting -= BrowserControl_NavigationStarting;
        }

        private void BrowserControl_NavigationStarting(object sender, NavigationStartingEventArgs e)
        {
            // File URIs, which include the local page, load normally.
            if (e.Uri.IsFile) return;

            // Every other navigation is cancelled inside the control and opened outside it through
            // WndHelper.OpenURL.
            e.Cancel = true;
            WndHelper.OpenURL(e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// 웹 응용 프로그램 인터페이스를 실행합니다.
        /// </summary>
        /// <param name="param">API 매개 변수</param>
        /// <returns></returns>
        public async override Task<ApiResult> RunWebApi(ApiParams param)
        {
            // UI 스레드로 전환
            return await Application.Current.Dispatcher.Invoke(() => RunWebApiInCore(param), DispatcherPriority.Render);
        }

        /// <summary>
        /// Only Request is lowercased, so RPartText and LPartText must already be lowercase to
        /// match; for example Request "GetComment", RPart "context", LPart "p" gives
        /// "getcomment_context_p". Any key not listed throws.
        /// </summary>
        async Task<ApiResult> RunWebApiInCore(ApiParams param)
        {
            // Parts are joined with '_', so an empty part leaves two underscores in a row in the
            // key.
            string request = $"{param.Request.ToLower()}_{param.RPartText}_{param.LPartText}";
            switch (request)
            {
                case "getcomment_context_p":
                    return GetCommentContext();

                // Here the key has an empty middle segment, which happens when RPart is
                // empty; "savescrolltop_p" would not match.
                case "savescrolltop__p":
                    return SaveScrollTop(param);

                case "copytext__p":
                    return CopyText(param);

                case "savecomment_savecomment_p":
                    return await SaveComment(param);

                case "editcomment_editcommentcontent_p":
                    return await EditComment(param);

                case "replycomment_replycommentcontent_p":
                    return await ReplyComment(param);

                case "createreply_createreply_p":
                    return await CreateReply(param);

                case "adddraftattachment_adddraftattachment_p":
                    return AddDraftAttachment();

                case "removedraftattachment_removedraftattachment_p":
                    return RemoveDraftAttachment(param);

                case "confirmdiscarddraft_discarddraft_p":
                    return ConfirmDiscardDraft();

                case "canceldraft_hidecommenteditdlg_p":
                    return CancelDraft();

                case "openattachment_openattachment_p":
                    return OpenAttachment(param);

                case "openattachmentwith_openattachmentwith_p":
                    return OpenAttachmentWith(param);

                case "saveattachment_saveattachment_p":
                    return SaveAttachment(param);

                case "saveimageas_saveimageas_p":
                    return SaveImageAs(param);

                case "deletecomment_deletecomment_p":
                    return DeleteComment(param);

                case "openlink_openlink_p":
                    return OpenLink(param);


                default:
                    throw new Exception();
            }
        }

        #region Commands

        // 코멘트의 상태값을 조회합니다.
        ApiResult GetCommentContext()
        {
            // This is a null check on the displayed comment; with nothing displayed the page
            // receives a null result.
            if (CommentVM is var comment && comment != null)
            {
                var data = BuildCommentContext(comment);
                // A comment with no saved position opens at the top (0).
                if (scrollTopDic.TryGetValue(comment.ID, out var scrollTop))
                    data.ScrollTop = scrollTop;
                else
                    data.ScrollTop = 0f;

                // The flag comes from the displayed view model, not from a reply.
                data.ValidateScroll = viewModel.ShouldShowCommentEditor;
                return ApiResult.From(data);
            }

            return ApiResult.From(null);
        }

        // 코멘트 데이터를 CommentResponseObj로 변환합니다.
        private CommentContextResponseObj BuildCommentContext(ProjectCommentVM data)
        {
            // Replies are converted by calling this method again on each one, so the whole reply
            // tree goes to the page in one object; Replies must not be null, since Select throws
            // on null.
            return new CommentContextResponseObj
            {
                ID = data.ID,
                TimeText = GetTimeText(data),
                CanEdit = data.CanComment,
                AuthorID = data.Commenter.LoginID,
                Author = data.Commenter.Name,
                Text = data.Text,
                AttachmentSet = data.Attachments?.Any() == true ? BuildAttachmentResponses(data.Attachments) : null,
                ShowEditor = (data.CurrentEditor != null),
                ReplySet = data.Replies.Select(x => BuildCommentContext(x)).ToList()
            };
        }

        /// <summary>
        /// Each size is turned into display text by CapacityText, and the list keeps the
        /// attachments' order, which is the index the page later sends back as AttachmentIndex.
        /// </summary>
        private static List<CommentAttachmentResponseObj> BuildAttachmentResponses(IEnumerable<Types.Mail.MailAttachment> attachments)
        {
            return attachments.Select(x => new CommentAttachmentResponseObj
            {
                Name = x.Name,
                Size = x.Size.CapacityText()
            }).ToList();
        }

        private string GetTimeText(ProjectCommentVM data)
        {
            // Updates before today show only the short date in the current culture; an update made
            // today shows "* " followed by the full date and time.
            if (data.Updated < DateTime.Today)
                return data.Updated.ToString("d");
            else
                return string.Format("* {0}", data.Updated);
        }

        /// <summary>
        /// A later save for the same ID overwrites the earlier one, and the values outlive this
        /// control because the dictionary is static.
        /// </summary>
        ApiResult SaveScrollTop(ApiParams param)
        {
            var request = param.GetJsonBody<CommentScrollTopRequestObj>();
            scrollTopDic[request.ID] = request.ScrollTop;
            return ApiResult.Completed;
        }

        // 답글 초안을 엽니다.
        async Task<ApiResult> ReplyComment(ApiParams param)
        {
            // Returns null to the page when the target ID is not inside the displayed comment
            // tree.
            var commentVM = FindCommentVM(param);
            if (commentVM == null)
                return ApiResult.From(null);

            var result = await viewModel.ReplyCommentAsync(commentVM);
            return BuildDraftResult(result);
        }

        // 수정 초안을 엽니다.
        async Task<ApiResult> EditComment(ApiParams param)
        {
            var commentVM = FindCommentVM(param);
            if (commentVM == null)
                return ApiResult.From(null);

            var result = await viewModel.EditCommentAsync(commentVM);
            return BuildDraftResult(result);
        }

        /// <summary>
        /// A failure shows its message, but a draft returned with the failure is still sent to the
        /// page; only a null draft gives null.
        /// </summary>
        ApiResult BuildDraftResult(Result<CommentDraft> result)
        {
            if (!result.Succeeded)
                ShowMessageBox(result.GetMessageText());

            var draft = result.Value;
            return ApiResult.From(draft != null ? BuildDraftResponse(draft) : null);
        }

        CommentDraftResponseObj BuildDraftResponse(CommentDraft draft)
        {
            return new CommentDraftResponseObj
            {
                EditorUrl = BuildEditorUrl(draft.MentionMembers.Any()),
                Attachments = BuildAttachmentResponses(draft.Attachments),
                Mentions = draft.MentionMembers.Select(x => new CommentMentionMemberResponseObj
                {
                    EmployeeID = x.ID,
                    Name = x.Name
                }).ToList()
            };
        }

        /// <summary>
        /// Returns a relative URL to CommentEditor.html whose TempData and DraftName are
        /// URL-encoded from the displayed view model's Text and ID; for ID 42 the draft name is
        /// "draft_42".
        /// </summary>
        string BuildEditorUrl(bool useMention)
        {
            string dark = Resources.IsDarkUITheme() ? "1" : "0";
            string tempData = HttpUtility.UrlEncode(viewModel.Text);
            string draftName = HttpUtility.UrlEncode(string.Format("draft_{0}", viewModel.ID));
            string useMail = useMention ? "1" : "0";
            return string.Concat(new[] { "CommentEditor.html?dark=", dark, "&TempData=", tempData, "&DraftName=", draftName, "&UseMail=", useMail });
        }

        // 첨부 파일을 추가합니다.
        ApiResult AddDraftAttachment()
        {
            // With no open draft no dialog is shown, and the page gets an empty list.
            var draft = viewModel.Draft;
            if (draft != null)
            {
                // 첨부 파일 선택 창
                OpenFileDialog dialog = new();

                // Several files can be picked at once, and all of them go to AddDraftAttachments
                // in one call.
                dialog.Multiselect = true;

                // 선택 창을 표시합니다.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // If adding fails, the error is only logged and the page still gets the
                    // draft's current attachments.
                    try
                    {
                        // 첨부 파일을 추가합니다.
                        viewModel.AddDraftAttachments(draft, dialog.FileNames);
                    }
                    catch (Exception e)
                    {
                        ApplicationLog.Log(e);
                    }
                }

                // 첨부 파일 정보를 반환합니다.
                return ApiResult.From(BuildAttachmentResponses(draft.Attachments));
            }

            // 초안이 없을 때
            return ApiResult.From(new List<CommentAttachmentResponseObj>());
        }

        // 첨부 파일을 제외합니다.
        ApiResult RemoveDraftAttachment(ApiParams param)
        {
            // The IDs come from the page, and the refreshed list that goes back lets the page
            // redraw what remains.
            var request = param.GetJsonBody<DraftAttachmentRequestObj>();
            var draft = viewModel.Draft;
            if (draft != null)
            {
                // 첨부 파일을 제외합니다.
                viewModel.RemoveDraftAttachment(draft, request.AttachmentIDs);
                return ApiResult.From(BuildAttachmentResponses(draft.Attachments));
            }

            return ApiResult.From(new List<CommentAttachmentResponseObj>());
        }

        // 초안 취소 확인
        ApiResult ConfirmDiscardDraft()
        {
            // The page receives the Yes/No answer and decides from it whether to discard.
            return ApiResult.From(ShowYesNoQuestionMessageBox("작성 중인 내용을 취소하시겠습니까?"));
        }

        // 초안을 취소합니다.
        ApiResult CancelDraft()
        {
            // The page sends this after the editor dialog closes.
            viewModel.CancelDraft();
            return ApiResult.Completed;
        }

        // 새 댓글을 만듭니다.
        async Task<ApiResult> CreateReply(ApiParams param)
        {
            // The project item is read before the reply is created so the refresh further down
            // targets the same item.
            var request = param.GetJsonBody<CommentDraftRequestObj>();
            var projectItem = CommentVM?.ProjectItem;

            // request.ID names the draft being completed; the same ID is used to store its
            // attachments and close it.
            var result = viewModel.CreateReply(request.ID, request.Body, request.MentionIDs);
            if (!result.Succeeded)
            {
                ShowMessageBox(result.GetMessageText());
                return ApiResult.From(false);
            }

            // A successful result without a comment is treated as failure as well.
            var comment = result.Value;
            if (comment == null)
                return ApiResult.From(false);

            // If storing attachments throws, the error is logged, false is returned and the draft
            // stays open, because CloseDraft is never reached.
            try
            {
                // 첨부 파일 저장
                await viewModel.SaveReplyAttachmentsAsync(request.ID, comment);
            }
            catch (Exception e)
            {
                ApplicationLog.Log(e);

                // 예외가 발생하면 실패
                return ApiResult.From(false);
            }

            // The comment list refreshes only after the reply and its attachments are stored, so
            // it does not show a reply without its files.
            ViewModelProjectHelper.RefreshComments(projectItem);

            // 글작성 완료, 초안 닫기
            viewModel.CloseDraft(request.ID);

            // 작업 성공 알림
            return ApiResult.From(true);
        }

        // 변경 사항을 저장합니다.
        async Task<ApiResult> SaveComment(ApiParams param)
        {
            // Follows the same order as CreateReply: save text, store attachments, refresh, close
            // the draft, then raise CommentSaved.
            var request = param.GetJsonBody<CommentDraftRequestObj>();
            var projectItem = CommentVM?.ProjectItem;

            // A failed save shows its message and returns false with the draft left open.
            var result = viewModel.SaveComment(request.ID, request.Body, request.MentionIDs);
            if (!result.Succeeded)
            {
                ShowMessageBox(result.GetMessageText());
                return ApiResult.From(false);
            }

            var comment = result.Value;
            if (comment == null)
                return ApiResult.From(false);

            // Attachments are stored only after the comment itself has been saved.
            try
            {
                // 첨부 파일 저장
                await viewModel.SaveAttachmentsAsync(comment);
            }
            catch (Exception e)
            {
                ApplicationLog.Log(e);

                // 예외가 발생하면 실패
                return ApiResult.From(false);
            }

            // The project item captured above is refreshed even if the displayed comment changes
            // during the await.
            ViewModelProjectHelper.RefreshComments(projectItem);

            // 글작성 완료, 초안 닫기
            viewModel.CloseDraft(request.ID);

            // 저장했다는 이벤트 발생
            CommentSaved?.Invoke(this, comment);

            // 작업 성공 알림
            return ApiResult.From(true);
        }

        // 코멘트를 삭제합니다.
        ApiResult DeleteComment(ApiParams param)
        {
            // An ID that is not found does nothing and still reports Completed.
            var commentVM = FindCommentVM(param);
            if (commentVM != null)
            {
                // DeleteButtonClick is raised only after a successful delete; a failure shows its
                // message instead.
                var result = viewModel.DeleteComment(commentVM);
                if (result.Failed)
                    ShowMessageBox(result.GetMessageText());
                else if (DeleteButtonClick != null)
                    // 코멘트가 삭제되었습니다.
                    DeleteButtonClick(this, commentVM);
            }
            // The page is always told Completed, whatever the result of the delete.
            return ApiResult.Completed;
        }

        /// <summary>
        /// The ID is looked up only inside the displayed comment and its replies; nothing is found
        /// when no comment is shown.
        /// </summary>
        ProjectCommentVM FindCommentVM(ApiParams param)
        {
            var request = param.GetJsonBody<CommentIdRequestObj>();
            var comment = CommentVM;
            return comment == null ? null : ViewModelProjectHelper.FindCommentByID(comment, request.ID);
        }

        // 첨부 파일을 엽니다.
        ApiResult OpenAttachment(ApiParams param)
        {
            // The lookup returns null for an unknown comment ID or attachment index, and then
            // nothing is opened.
            if (FindAttachmentSet(param) is var attachmentSet && attachmentSet.HasValue)
            {
                // The file is copied and opened in the background; the page gets Completed before
                // the copy finishes.
                RunUserAction(async () =>
                {
                    string filePath = await SaveAttachmentToTempFile(attachmentSet.Value.Item1, attachmentSet.Value.Item2);
                    if (filePath != null)
                        RunProcess(filePath, "", true);
                });
            }
            return ApiResult.Completed;
        }

        // 첨부 파일을 외부 프로그램으로 엽니다.
        ApiResult OpenAttachmentWith(ApiParams param)
        {
            if (FindAttachmentSet(param) is var attachmentSet && attachmentSet.HasValue)
            {
                RunUserAction(async () =>
                {
                    string filePath = await SaveAttachmentToTempFile(attachmentSet.Value.Item1, attachmentSet.Value.Item2);
                    if (filePath != null)
                        RunProcess("rundll32.exe", "Shell32.dll,OpenAs_RunDLL " + filePath, false); // OpenWith 다이얼로그 실행
                });
            }
            return ApiResult.Completed;
        }

        // 첨부 파일을 저장합니다.
        ApiResult SaveAttachment(ApiParams param)
        {
            if (FindAttachmentSet(param) is var attachmentSet && attachmentSet.HasValue)
            {
                // The dialog and the write run inside this call, because the Action form of
                // RunUserAction has nothing to wait on.
                RunUserAction(() =>
                {
                    var attachment = attachmentSet.Value.Item2;
                    var extension = attachment.Extension;

                    SaveFileDialog fileDialog = new()
                    {
                        FileName = attachment.Name,
                        DefaultExt = extension,
                        Filter = attachment.FileFilter,
                        FilterIndex = string.IsNullOrEmpty(extension) ? 1 : 2
                    };
                    try
                    {
                        if (fileDialog.ShowDialog() == DialogResult.OK)
                            EmailContents.SaveAttachmentFile(attachment, fileDialog.FileName);
                    }
                    finally
                    {
                        // The finally disposes the dialog whether it was confirmed, cancelled or
                        // threw.
                        fileDialog?.Dispose();
                    }
                });
            }
            return ApiResult.Completed;
        }

        // 사용자가 작업을 수행합니다.
        async void RunUserAction(Func<Task> action)
        {
            await action();
        }

        // 사용자가 작업을 수행합니다.
        void RunUserAction(Action action)
        {
            // Wraps a synchronous action in a task that is already complete, so the action runs to
            // its end before this call returns.
            RunUserAction(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        // 첨부 파일 정보를 찾습니다.
        (ProjectCommentVM, Types.Mail.MailAttachment)? FindAttachmentSet(ApiParams param)
        {
            // Both the comment ID and the attachment index come from the page's JSON body.
            var request = param.GetJsonBody<CommentAttachmentRequestObj>();
            var commentVM = CommentVM != null ? ViewModelProjectHelper.FindCommentByID(CommentVM, request.CommentID) : null;
            if (commentVM == null)
                return null;

            // ElementAtOrDefault yields null for an index that is negative or past the end, so an
            // index of 5 on three attachments returns null rather than throwing.
            var attachment = commentVM.Attachments.ElementAtOrDefault(request.AttachmentIndex);
            return attachment != null ? (commentVM, attachment) : null;
        }

        // 첨부 파일을 임시 파일로 저장합니다.
        static async Task<string> SaveAttachmentToTempFile(ProjectCommentVM commentVM, Types.Mail.MailAttachment attachment)
        {
            // Each call gets its own folder under the temp path, named Project, Comment, the
            // project ID, the comment ID and a new 32-digit GUID, so opening the same attachment
            // twice does not reuse a file.
            string directory = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "Project", "Comment", commentVM.ProjectID.ToString(), commentVM.ID.ToString(), Guid.NewGuid().ToString("N")));
            // GetFileName keeps only the last segment of the name, so "a/b/report.pdf" becomes
            // "report.pdf"; a name ending in a separator gives an empty string and null.
            string fileName = Path.GetFileName(attachment.Name);
            if (string.IsNullOrEmpty(fileName))
                return null;

            string filePath = Path.GetFullPath(Path.Combine(directory, fileName));
            // The full path must start with the folder plus a separator, compared without case;
            // otherwise null is returned and nothing is written.
            if (!filePath.StartsWith(directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return null;

            // Creating the folder and writing the file run on a pool thread, so the UI thread is
            // not held during the write.
            await Task.Run(() =>
            {
                // 임시 데이터 폴더에 파일 저장
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                EmailContents.SaveAttachmentFile(attachment, filePath);
            });
            return filePath;
        }

        // 텍스트를 복사합니다.
        ApiResult CopyText(ApiParams param)
        {
            // The text is put on the clipboard before Completed goes back to the page.
            var body = param.GetJsonBody<CopyTextRequestObj>().Body;
            RunUserAction(() => Clipboard.SetText(body));
            return ApiResult.Completed;
        }

        // 이미지를 다른 이름으로 저장합니다.
        ApiResult SaveImageAs(ApiParams param)
        {
            var body = param.GetJsonBody<SaveImageRequestObj>().Body;
            // The save is handed to EmailContents with the page-supplied body and finishes before
            // the page is answered.
            RunUserAction(() => EmailContents.SaveImageAs(body));
            return ApiResult.Completed;
        }

        // 하이퍼링크를 엽니다.
        ApiResult OpenLink(ApiParams param)
        {
            var body = param.GetJsonBody<OpenLinkRequestObj>();
            // Only absolute http and https links are opened; other links and unparsable text are
            // ignored, and Completed is returned either way.
            if (Uri.TryCreate(body.Body, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                RunUserAction(() => WndHelper.OpenURL(body.Body));
            }
            return ApiResult.Completed;
        }

        #endregion
    }
}
