/*
 * Hosts a browser page that renders a project comment thread and answers API calls coming back
 * from that page. ShowComment and ClearComment swap the current comment view model and re-run the
 * page's refresh script, which pulls the thread through the context API. InvokeApiAsync marshals
 * every page request onto the dispatcher and routes it by API name to handlers for drafts,
 * replies, edits, deletes, attachments, clipboard and links. Draft state lives in viewModel, so
 * the draft handlers only work between a reply or edit request and the later save or cancel.
 * Attachment actions run detached from the API reply, so the page gets its answer before any
 * dialog or process finishes.
 */
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Controls.Mail;
using LanvaNo.Core;
using LanvaNo.Types.Option;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.CommentBrowserVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace LanvaNo.Controls.Project
{
    public partial class CommentBrowserControl : BrowserControlBase
    {
        /// <summary>
        /// Shared by every instance and keyed by comment id, so a scroll position saved in one
        /// control is restored by any later control showing the same comment; nothing here removes
        /// entries.
        /// </summary>
        private static readonly Dictionary<int, double> scrollTopDic = new Dictionary<int, double>();

        public ProjectCommentVM CommentVM => viewModel.CommentVM;

        /// <summary>
        /// Raised only after viewModel.DeleteComment reports success, carrying the view model of
        /// the deleted comment or reply.
        /// </summary>
        public event EventHandler<ProjectCommentVM> DeleteButtonClick;
        public event EventHandler<ProjectComment> CommentSaved;

        protected override string PageUrl => BuildPageUrl();

        #region ZoomFactor

        public double ZoomFactor => BrowserControl.ZoomFactor;

        /// <summary>
        /// Subscriptions are forwarded straight to the browser control, so handlers attach to it
        /// and not to this control.
        /// </summary>
        public event EventHandler ZoomFactorChanged
        {
            add => BrowserControl.ZoomFactorChanged += value;
            remove => BrowserControl.ZoomFactorChanged -= value;
        }

        #endregion

        public void ShowComment(ProjectCommentVM commentVM)
        {
            ChangeCommentVM(commentVM);
        }

        public void ClearComment()
        {
            ChangeCommentVM();
        }

        /// <summary>
        /// Called with no argument to clear the view. The handler comes off the old model before
        /// the new one is set, so a model that has been swapped out can no longer trigger
        /// refreshes.
        /// </summary>
        private void ChangeCommentVM(ProjectCommentVM commentVM = null)
        {
            var previous = CommentVM;
            if (previous != null) previous.Updated -= CommentVM_Updated;
            viewModel.CommentVM = commentVM;
            if (commentVM != null)
            {
                // Removing before adding keeps the subscription single when the same model is
                // shown again, so one update causes one refresh.
                commentVM.Updated -= CommentVM_Updated;
                commentVM.Updated += CommentVM_Updated;
            }
            Refresh();
        }

        private void CommentVM_Updated(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Adds the theme parameter from GetUrlParams to the page address, then resolves the result
        /// against a second resource path.
        /// </summary>
        private string BuildPageUrl()
        {
            var pageUrl = UrlBuilder.Build(ContextFactory.Create(), StringResourceLoader.GetString(59230), BaseAddress, GetUrlParams());
            return UrlResolver.Resolve(StringResourceLoader.GetString(59199), pageUrl);
        }

        private Dictionary<string, string> GetUrlParams()
        {
            var urlParams = new Dictionary<string, string>();

            // The value for the theme key is picked from the current user's light or dark setting
            // when the URL is built, so a later theme change needs a rebuilt URL.
            urlParams.Add(StringResourceLoader.GetString(59152), CurrentUserProvider.Current.IsLightTheme ? StringResourceLoader.GetString(58623) : StringResourceLoader.GetString(59146));

            return urlParams;
        }

        /// <summary>
        /// Runs a page script with no arguments; the page is expected to call back through
        /// InvokeApiAsync for fresh data, which is how view model changes reach the screen.
        /// </summary>
        public void Refresh()
        {
            ExecuteScript(StringResourceLoader.GetString(58550), null);
        }

        public void CloseImageDialog()
        {
            ExecuteScript(StringResourceLoader.GetString(58864), null);
        }

        public void SetZoomFactor(double factor)
        {
            BrowserControl.SetZoomFactor(factor);
        }

        protected override void InitializeBrowser()
        {
            base.InitializeBrowser();
            // The saved comment zoom is applied before the navigation handler is attached.
            BrowserControl.SetZoomFactor(UIOption.Instance.CommentZoom);
            BrowserControl.NavigationStarting += BrowserControl_NavigationStarting;
        }

        /// <summary>
        /// Once the control goes away, this control's own NavigationStarting handler is detached.
        /// </summary>
        protected override void ConfigureBrowserEvents()
        {
            base.ConfigureBrowserEvents();
            BrowserControl.NavigationStarting -= BrowserControl_NavigationStarting;
        }

        /// <summary>
        /// File URIs load inside the control; every other navigation is cancelled and handed to the
        /// external opener, so links never replace the comment page.
        /// </summary>
        private void BrowserControl_NavigationStarting(object sender, NavigationStartingEventArgs e)
        {
            if (new Uri(e.Uri).IsFile) return;

            e.Cancel = true;

            ProcessManager.OpenURL(e.Uri);
        }

        /// <summary>
        /// Every request runs on the dispatcher at Render priority. Handlers that finish at once
        /// are wrapped with Task.FromResult, and async handlers return their own task. A name that
        /// matches no branch throws NotSupportedException inside the invoked delegate.
        /// </summary>
        public override Task<ApiResult> InvokeApiAsync(ApiParams param)
        {
            return DispatcherInvoker.Invoke(() =>
            {
                string apiName = param.GetValue<string>(StringResourceLoader.GetString(49884));

                if (apiName == StringResourceLoader.GetString(49862)) return Task.FromResult(GetCommentContext());
                if (apiName == StringResourceLoader.GetString(49848)) return Task.FromResult(SaveScrollTop(param));
                if (apiName == StringResourceLoader.GetString(50011)) return ReplyComment(param);
                if (apiName == StringResourceLoader.GetString(49932)) return EditComment(param);
                if (apiName == StringResourceLoader.GetString(50698)) return Task.FromResult(AddDraftAttachment());
                if (apiName == StringResourceLoader.GetString(51810)) return Task.FromResult(RemoveDraftAttachment(param));
                if (apiName == StringResourceLoader.GetString(52924)) return Task.FromResult(ConfirmDiscardDraft());
                if (apiName == StringResourceLoader.GetString(49400)) return Task.FromResult(CancelDraft());
                if (apiName == StringResourceLoader.GetString(49366)) return CreateReply(param);
                if (apiName == StringResourceLoader.GetString(49334)) return SaveComment(param);
                if (apiName == StringResourceLoader.GetString(49801)) return Task.FromResult(DeleteComment(param));
                if (apiName == StringResourceLoader.GetString(52852)) return Task.FromResult(OpenAttachment(param));
                if (apiName == StringResourceLoader.GetString(50236)) return Task.FromResult(OpenAttachmentWith(param));
                if (apiName == StringResourceLoader.GetString(52754)) return Task.FromResult(SaveAttachment(param));
                if (apiName == StringResourceLoader.GetString(57253)) return Task.FromResult(CopyText(param));
                if (apiName == StringResourceLoader.GetString(49305)) return Task.FromResult(SaveImageAs(param));
                if (apiName == StringResourceLoader.GetString(57217)) return Task.FromResult(OpenLink(param));

                throw new NotSupportedException();
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// With no comment shown the page receives a success carrying null. Otherwise it gets the
        /// whole thread plus the last stored scroll position for the root id, 0.0 if none was
        /// saved.
        /// </summary>
        private ApiResult GetCommentContext()
        {
            var commentVM = CommentVM;
            if (commentVM != null)
            {
                var contextObj = BuildCommentContext(commentVM);
                contextObj.ScrollTop = scrollTopDic.TryGetValue((int)commentVM.Id, out double scrollTop) ? scrollTop : 0.0;
                return ApiResult.Success(contextObj);
            }

            return ApiResult.Success(null);
        }

        /// <summary>
        /// Recurses through Replies, so each reply at any depth gets the same shape with its own
        /// SubComments. Edit and delete rights both come from IsMine alone.
        /// </summary>
        private CommentContextResponseObj BuildCommentContext(ProjectCommentVM data)
        {
            return new CommentContextResponseObj
            {
                Id = (int)data.Id,
                Owner = data.Comment.WriterId,
                Author = data.Comment.WriterName,
                Date = FormatCreatedDate(),
                Body = data.Content,
                CanEdit = data.IsMine,
                CanDelete = data.IsMine,
                Attachments = BuildAttachmentList(),
                SubComments = data.Replies.Select(x => BuildCommentContext(x)).ToList()
            };

            List<CommentAttachmentResponseObj> BuildAttachmentList()
            {
                // The null-conditional makes a null list and an empty list both give null, so the
                // page sees no attachments array rather than an empty one.
                return data.Comment.Attachments?.Any() == true ? BuildAttachmentResponses(data.Comment.Attachments) : null;
            }

            string FormatCreatedDate()
            {
                // A comment written today uses a format given the date once; older comments use
                // another format that receives the same date twice.
                if (data.WriteDate.Date == DateTime.Today)
                {
                    return string.Format(StringResourceLoader.GetString(41811), data.WriteDate);
                }
                return string.Format(StringResourceLoader.GetString(41168), data.WriteDate, data.WriteDate);
            }
        }

        private static List<CommentAttachmentResponseObj> BuildAttachmentResponses(IEnumerable<MailAttachment> attachments) =>
            attachments.Select(x => new CommentAttachmentResponseObj { Name = x.FileName, Size = x.Size }).ToList();

        /// <summary>
        /// Overwrites any earlier value for the id, so only the latest position per comment is
        /// kept.
        /// </summary>
        private ApiResult SaveScrollTop(ApiParams param)
        {
            var obj = RequestBinder.Bind<CommentScrollTopRequestObj>(param.Data);
            scrollTopDic[obj.Id] = obj.ScrollTop;

            return ApiResult.NoResult;
        }

        /// <summary>
        /// An id not found in the current thread, or no thread at all, returns a null draft without
        /// touching viewModel.
        /// </summary>
        private async Task<ApiResult> ReplyComment(ApiParams param)
        {
            var commentVM = FindCommentVM(param);
            if (commentVM == null) return ApiResult.Success(null);

            var result = await viewModel.CreateReplyDraftAsync(commentVM);
            return BuildDraftResult(result);
        }

        private async Task<ApiResult> EditComment(ApiParams param)
        {
            var commentVM = FindCommentVM(param);
            if (commentVM == null) return ApiResult.Success(null);

            var result = await viewModel.CreateEditDraftAsync(commentVM);
            return BuildDraftResult(result);
        }

        /// <summary>
        /// A failed result still falls through after the alert: whatever Value holds is returned,
        /// and a null Value gives a null response.
        /// </summary>
        private ApiResult BuildDraftResult(Result<CommentDraft> result)
        {
            if (!result.IsSuccess) ExecuteAlert(result.Error);

            var draft = result.Value;
            return ApiResult.Success(draft != null ? BuildDraftResponse(draft) : null);
        }

        private CommentDraftResponseObj BuildDraftResponse(CommentDraft draft) => new CommentDraftResponseObj
        {
            EditorUrl = BuildEditorUrl(draft.Mentions.Any()),
            Attachments = BuildAttachmentResponses(draft.Attachments),
            MentionMembers = draft.Mentions.Select(x => new CommentMentionMemberResponseObj { Id = x.Id, Name = x.Name }).ToList()
        };

        /// <summary>
        /// Both ids are URL-encoded before they are joined with fixed resource pieces. The draft id
        /// is formatted through a resource pattern first. useMention is true only when the draft
        /// carries at least one mention.
        /// </summary>
        private string BuildEditorUrl(bool useMention)
        {
            string color = CurrentUserProvider.Current.IsLightTheme ? StringResourceLoader.GetString(64656) : StringResourceLoader.GetString(63065);
            string commentId = HttpUtility.UrlEncode(viewModel.CommentID);
            string draftId = HttpUtility.UrlEncode(string.Format(StringResourceLoader.GetString(64643), viewModel.DraftID));
            string edit = useMention ? StringResourceLoader.GetString(64618) : StringResourceLoader.GetString(64612);

            return string.Concat(StringResourceLoader.GetString(64602), color, StringResourceLoader.GetString(64544), commentId, StringResourceLoader.GetString(64534), draftId, StringResourceLoader.GetString(64513), edit);
        }

        /// <summary>
        /// Without an active draft the page gets an empty list and no dialog opens. Errors from
        /// AddAttachment are logged and swallowed. The draft's current list is returned whether the
        /// dialog was cancelled, succeeded or failed.
        /// </summary>
        private ApiResult AddDraftAttachment()
        {
            var draft = viewModel.Draft;
            if (draft == null) return ApiResult.Success(new List<CommentAttachmentResponseObj>());
            var ofd = new WinForms.OpenFileDialog();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == WinForms.DialogResult.OK)
            {
                try
                {
                    viewModel.AddAttachment(draft, ofd.FileNames);
                }
                catch (Exception e)
                {
                    ErrorLog.Logger.Error(e, "");
                }
            }
            return ApiResult.Success(BuildAttachmentResponses(draft.Attachments));
        }

        /// <summary>
        /// Index is the position the page sent; the view model decides what an out-of-range value
        /// does.
        /// </summary>
        private ApiResult RemoveDraftAttachment(ApiParams param)
        {
            var reqObj = RequestBinder.Bind<DraftAttachmentRequestObj>(param.Data);
            var draft = viewModel.Draft;
            if (draft == null) return ApiResult.Success(new List<CommentAttachmentResponseObj>());
            viewModel.RemoveAttachment(draft, reqObj.Index);
            return ApiResult.Success(BuildAttachmentResponses(draft.Attachments));
        }

        /// <summary>
        /// Returns the user's answer to the page so the page decides whether to call CancelDraft.
        /// </summary>
        private ApiResult ConfirmDiscardDraft()
        {
            return ApiResult.Success(ExecuteConfirm(StringResourceLoader.GetString(64885)));
        }

        private ApiResult CancelDraft()
        {
            viewModel.RemoveDraft();
            return ApiResult.NoResult;
        }

        /// <summary>
        /// A validation error is alerted, but every failure path returns Success(false) instead of
        /// an error result, so the page only checks the flag.
        /// </summary>
        private async Task<ApiResult> CreateReply(ApiParams param)
        {
            var reqObj = RequestBinder.Bind<CommentDraftRequestObj>(param.Data);
            var result = viewModel.CreateReply(reqObj.Id, reqObj.Html);
            if (!result.IsSuccess)
            {
                ExecuteAlert(result.Error);
                return ApiResult.Success(false);
            }

            var comment = result.Value;
            if (comment == null) return ApiResult.Success(false);

            try
            {
                await viewModel.SaveReplyAsync(reqObj.Id, comment);
            }
            catch (Exception e)
            {
                ErrorLog.Logger.Error(e, "");
                return ApiResult.Success(false);
            }

            // The draft is cleared only after the save completes, so a failed save leaves the text
            // in place for another attempt.
            viewModel.ClearDraft(reqObj.Id);

            return ApiResult.Success(true);
        }

        private async Task<ApiResult> SaveComment(ApiParams param)
        {
            var reqObj = RequestBinder.Bind<CommentDraftRequestObj>(param.Data);
            var result = viewModel.CreateEditedComment(reqObj.Id, reqObj.Html);
            if (!result.IsSuccess)
            {
                ExecuteAlert(result.Error);
                return ApiResult.Success(false);
            }

            var comment = result.Value;
            if (comment == null) return ApiResult.Success(false);

            try
            {
                await viewModel.UpdateCommentAsync(comment);
            }
            catch (Exception e)
            {
                ErrorLog.Logger.Error(e, "");
                return ApiResult.Success(false);
            }

            viewModel.ClearDraft(reqObj.Id);

            // Raised after the draft is cleared and only on a successful update; a reply saved
            // through CreateReply raises nothing.
            CommentSaved?.Invoke(this, comment);

            return ApiResult.Success(true);
        }

        private ApiResult DeleteComment(ApiParams param)
        {
            var commentVM = FindCommentVM(param);
            if (commentVM == null) return ApiResult.NoResult;

            var result = viewModel.DeleteComment(commentVM);

            if (!result.IsSuccess)
            {
                ExecuteAlert(result.Error);
                return ApiResult.NoResult;
            }

            DeleteButtonClick?.Invoke(this, commentVM);

            return ApiResult.NoResult;
        }

        /// <summary>
        /// Searches the whole thread under the current root, so replies can be matched as well as
        /// the root. The request is bound before the null check.
        /// </summary>
        private ProjectCommentVM FindCommentVM(ApiParams param)
        {
            var reqObj = RequestBinder.Bind<CommentIdRequestObj>(param.Data);
            var commentVM = CommentVM;
            if (commentVM == null) return null;
            return commentVM.FindMemberOrNull(reqObj.Id);
        }

        private ApiResult OpenAttachment(ApiParams param)
        {
            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet.HasValue)
            {
                // Fire-and-forget: the API answers NoResult at once while the file is written and
                // opened afterwards.
                RunUserAction(async () =>
                {
                    string filePath = await SaveAttachmentToTempFile(attachmentSet.Value.Item1, attachmentSet.Value.Item2);
                    if (filePath != null)
                    {
                        ProcessStarter.Start(filePath, "", true);
                    }
                });
            }
            return ApiResult.NoResult;
        }

        private ApiResult OpenAttachmentWith(ApiParams param)
        {
            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet.HasValue)
            {
                RunUserAction(async () =>
                {
                    string filePath = await SaveAttachmentToTempFile(attachmentSet.Value.Item1, attachmentSet.Value.Item2);
                    if (filePath != null)
                    {
                        ProcessStarter.Start(StringResourceLoader.GetString(4764), string.Concat(StringResourceLoader.GetString(4722), filePath), false);
                    }
                });
            }
            return ApiResult.NoResult;
        }

        private ApiResult SaveAttachment(ApiParams param)
        {
            var attachmentSet = FindAttachmentSet(param);
            if (attachmentSet.HasValue)
            {
                RunUserAction(() =>
                {
                    var attachment = attachmentSet.Value.Item2;
                    string filter = attachment.Filter;
                    WinForms.SaveFileDialog sfd = new WinForms.SaveFileDialog()
                    {
                        FileName = attachment.FileName,
                        Filter = filter,
                        Title = attachment.Title,
                        FilterIndex = string.IsNullOrEmpty(filter) ? 1 : 2,
                    };
                    try
                    {
                        if (sfd.ShowDialog() == WinForms.DialogResult.OK)
                        {
                            PlatformTools.WriteFile(attachment, sfd.FileName);
                        }
                    }
                    finally
                    {
                        sfd?.Dispose();
                    }
                });
            }
            return ApiResult.NoResult;
        }

        /// <summary>
        /// async void, so an exception from the awaited action is not caught here and surfaces on
        /// the captured context.
        /// </summary>
        private async void RunUserAction(Func<Task> action)
        {
            await action();
        }

        /// <summary>
        /// Wraps a synchronous action as a completed task; the action runs fully before this call
        /// returns.
        /// </summary>
        private void RunUserAction(Action action) => RunUserAction(() =>
        {
            action();
            return Task.CompletedTask;
        });

        /// <summary>
        /// Null when nothing is shown, the id is not in the thread, or Index is past the end, since
        /// ElementAtOrDefault yields null for out-of-range positions.
        /// </summary>
        private (ProjectCommentVM, MailAttachment)? FindAttachmentSet(ApiParams param)
        {
            var attachmentObj = RequestBinder.Bind<CommentAttachmentRequestObj>(param.Data);
            var commentVM = CommentVM;
            ProjectCommentVM matchedComment = commentVM == null ? null : commentVM.FindMemberOrNull(attachmentObj.Id);
            if (matchedComment == null) return null;
            var matchedAttachment = matchedComment.Comment.Attachments.ElementAtOrDefault(attachmentObj.Index);
            if (matchedAttachment == null) return null;
            return (matchedComment, matchedAttachment);
        }

        private static async Task<string> SaveAttachmentToTempFile(ProjectCommentVM commentVM, MailAttachment attachment)
        {
            // A fresh GUID folder per call keeps repeated opens of the same attachment from
            // colliding or locking an earlier copy.
            var folderPath = Path.GetFullPath(Path.Combine(
                PlatformTools.GetTempDir(),
                StringResourceLoader.GetString(4646),
                StringResourceLoader.GetString(4611),
                commentVM.ProjectId.ToString(),
                commentVM.Id.ToString(),
                Guid.NewGuid().ToString(StringResourceLoader.GetString(5106))));
            // GetFileName drops any directory part the stored name carries.
            var fileName = Path.GetFileName(attachment.FileName);
            if (string.IsNullOrEmpty(fileName)) return null;

            var filePath = Path.GetFullPath(Path.Combine(folderPath, fileName));
            // Rejects names that resolve outside the new folder. For example, a name of ".."
            // resolves to the folder's parent, whose directory is the comment-id folder, not
            // folderPath, so null is returned.
            if (!string.Equals(Path.GetDirectoryName(filePath), folderPath, StringComparison.OrdinalIgnoreCase)) return null;

            // Folder creation and the write run on the thread pool, so the dispatcher stays free
            // during large writes.
            await Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                PlatformTools.WriteFile(attachment, filePath);
            });

            return filePath;
        }

        /// <summary>
        /// The clipboard call runs through RunUserAction, so any exception it throws reaches the
        /// dispatcher, not the page's API result.
        /// </summary>
        private ApiResult CopyText(ApiParams param)
        {
            var body = RequestBinder.Bind<CopyTextRequestObj>(param.Data);
            RunUserAction(() => Clipboard.SetText(body.Text));
            return ApiResult.NoResult;
        }

        private ApiResult SaveImageAs(ApiParams param)
        {
            var body = RequestBinder.Bind<SaveImageRequestObj>(param.Data);
            RunUserAction(() => ImageSaveHelper.SaveAs(body.Src));
            return ApiResult.NoResult;
        }

        private ApiResult OpenLink(ApiParams param)
        {
            var body = RequestBinder.Bind<OpenLinkRequestObj>(param.Data);
            // Only absolute http and https URLs are opened; anything else is dropped without a
            // message, and the page always gets NoResult.
            if (Uri.TryCreate(body.Url, UriKind.Absolute, out Uri uriResult))
            {
                if (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps)
                {
                    RunUserAction(() => ProcessManager.OpenURL(body.Url));
                }
            }
            return ApiResult.NoResult;
        }
    }
}
