using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The message view's state, its page's requests and the members its pieces call that no
    /// piece holds: the shown data, the dispatch of the page's actions, the answers to the page.
    /// </summary>
    public partial class MailMessageBrowserControl
    {
        // What the view shows: the data of a message or a member's mails, or an error with its reload.
        private RefreshData currentData;
        private string errorMessage;
        private Action reloadFromError;

        // Replies to invitations under way, so that a second click sends nothing twice.
        private readonly HashSet<MailMessageVM> replyingScheduleMessages = new HashSet<MailMessageVM>();

        // Project mails are read with the projects' current storage version.
        private readonly int projectUseVersion = 1;

        // The print preview of a HWP document needs its viewer, which this machine does not have.
        private object HwpViewer => null;

        private bool isEzPaint => HwpViewer != null;

        private static string[] flagProperties = { nameof(MailMessageVM.IsRead), nameof(MailMessageVM.Flagged), nameof(MessageBaseVM.Labels) };

        public MailMessageBrowserControl()
        {
            bool initialized = false;
            Loaded += (s, e) =>
            {
                if (initialized) return;
                initialized = true;
                InitializeBrowser();
                BrowserInitialized?.Invoke(this, EventArgs.Empty);
            };
            Unloaded += (s, e) =>
            {
                if (!initialized) return;
                initialized = false;
                ConfigureBrowserEvents();
            };
        }

        /// <summary>Raised once the browser is set up, before the page first asks for its data.</summary>
        public event EventHandler BrowserInitialized;

        protected override string PageUrl => PageKey;

        /// <summary>Opens the page again (its data stays: the page asks for it anew).</summary>
        public void ReloadDocument() => WebView?.Reload();

        /// <summary>Follows the link that has the focus on the page (Enter).</summary>
        public void InvokeFocusHyperlink() => ExecuteGenericScript(BrowserControlRequests.InvokeFocusHyperlink);

        /// <summary>The message that the view shows first, for the requests that take no message.</summary>
        private MessageBaseVM cachedMaliMessageVm => currentData?.GetDefaultMessage();

        private MessageBaseVM messageVm => currentData?.messageVM;

        /// <summary>The bridge that answers the page: this control.</summary>
        private MailMessageBrowserControl ApiBridge => this;

        /// <summary>
        /// The page's requests, each to its handler by its name, on the UI thread once it is idle
        /// (the thread of the control's windows and the shown data).
        /// </summary>
        public override Task<ApiResult> DispatchAsync(ApiParams param)
        {
            return Dispatcher.Invoke(async () =>
            {
                switch (param.Action)
                {
                    case nameof(LoadRefreshData):
                        return await LoadRefreshData();
                    case nameof(GetMessageBody):
                        return await GetMessageBody(param.Deserialize<MessageIdRequestObj>().Id);
                    case nameof(CreateTonnageCard):
                        return CreateTonnageCard(param);
                    case nameof(CreateCargoCard):
                        return CreateCargoCard(param);
                    case nameof(CreateTcCard):
                        return CreateTcCard(param);
                    case nameof(ReplySchedule):
                        return ReplySchedule(param);
                    case nameof(OpenAttachment):
                        return OpenAttachment(param);
                    case nameof(OpenAttachmentWith):
                        return OpenAttachmentWith(param);
                    case nameof(SaveAttachment):
                        return SaveAttachment(param);
                    case nameof(CopyText):
                        return CopyText(param);
                    case nameof(SaveImageAs):
                        return SaveImageAs(param);
                    case nameof(OpenLink):
                        return OpenLink(param);
                    case nameof(ReloadFromError):
                        return ReloadFromError();
                    case nameof(PrintReady):
                        return PrintReady();
                    case nameof(PrintCompleted):
                        return PrintCompleted();
                    case nameof(ExpandMessage):
                        return await ExpandMessage(param);
                    case nameof(LoadMoreThreadMessages):
                        return await LoadMoreThreadMessages();
                    case nameof(EditMemo):
                        return EditMemo(param);
                    case "Reply":
                    case "ReplyAll":
                    case "Forward":
                        return ReplyOrForward(param);
                    case "DropdownMenu":
                        return RaiseMessageEvent(DropdownMenuRequested, param);
                    case "MoveToRelatedThread":
                        return RaiseMessageEvent(MoveToRelatedThreadRequested, param);
                    case "ShowCard":
                    case "GoToCardManager":
                        return ShowCardOrManager(param);
                    case "ShowSharedInformation":
                        return ShowSharedInformation(param);
                    case "ClosePopupMenu":
                        PopupMenuCloseRequested?.Invoke(this, EventArgs.Empty);
                        return ApiResult.OK;
                }
                // As the page's own dispatch (.PageDispatch's RaiseEvent): an action no handler takes gets no data, not a failure.
                return null;
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>A message of the thread that the page opens: read, marked read, and shown with its headers.</summary>
        private async Task<ApiResult> ExpandMessage(ApiParams param)
        {
            var refreshData = currentData;
            var messageVM = FindMessageVM(param);
            if (refreshData == null || messageVM == null)
                return ApiResult.OK;
            await refreshData.WhenAllIfValid(messageVM.LoadMailBody(true));
            await refreshData.WhenAllIfValid(messageVM.FetchMembers(), messageVM.MarkAsRead());
            if (!refreshData.IsAvailable)
                return ApiResult.OK;
            return new ApiResult(BuildContextResponseData(GetSectionId(messageVM), messageVM, true, refreshData.MenuMode));
        }

        /// <summary>
        /// The rest of the thread, which reaches the page through the thread's collection: a
        /// message's thread is read on the first ask (whole), a member's mails a batch at a time.
        /// </summary>
        private async Task<ApiResult> LoadMoreThreadMessages()
        {
            if (currentData?.HasThreadMessages() == false)
                await currentData.LoadThreadMessages();
            else if (currentData != null)
                await currentData.FetchMoreThreadMessages();
            return ApiResult.OK;
        }

        private ApiResult EditMemo(ApiParams param)
        {
            if (FindMessageVM(param) is MailMessageVM message)
                RunUserAction(() => OpenMemoDialog(message));
            return ApiResult.OK;
        }

        /// <summary>
        /// As .PageDispatch's ShowSharedInformation, for a shared project's mail: what the project's users
        /// did with it (the opener of `.xaml.cs` and `.ProjectMail`); the page has its answer at once.
        /// </summary>
        private ApiResult ShowSharedInformation(ApiParams param)
        {
            if (FindMessageVM(param) is LanvaNo.ViewModel.Project.ProjectMessageVM projectMessage)
                RunUserAction(() => ShowSharedUserActivityWindow(projectMessage));
            return ApiResult.OK;
        }

        internal void ShowSharedUserActivityWindow(MessageBaseVM messageVm) =>
            new LanvaNo.Windows.Project.SharedUsersActivityWindow((LanvaNo.ViewModel.Project.ProjectMessageVM)messageVm) { Owner = Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// As .PageDispatch's Reply, ReplyAll and Forward: the compose window opens on the page's message
        /// (.ReplyForward's ReplyMessage and ForwardMessage); the page has its answer at once.
        /// </summary>
        private ApiResult ReplyOrForward(ApiParams param)
        {
            var messageVM = FindMessageVM(param);
            if (messageVM == null)
                return ApiResult.OK;
            if (param.Action == "Forward")
                RunUserAction(() => ForwardMessage(messageVM));
            else if (param.Action == "ReplyAll")
                RunUserAction(() => LanvaNo.Windows.Mail.MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), messageVM, true));
            else
                ReplyMessage(messageVM);
            return ApiResult.OK;
        }

        /// <summary>
        /// A card made from the page's message in its own window (.Cards' ShowCardWindow), or the card
        /// tab on the message's cards (.Cards' GoToCardManager); the page has its answer at once.
        /// </summary>
        private ApiResult ShowCardOrManager(ApiParams param)
        {
            var messageVM = FindMessageVM(param);
            var index = param.Deserialize<MessageCardRequestObj>()?.Index;
            if (messageVM == null)
                return ApiResult.OK;
            if (param.Action == "ShowCard")
                RunUIAction(() => ShowCardWindow(messageVM, index ?? -1));
            else
                RunUIAction(() => GoToCardManager(messageVM, index));
            return ApiResult.OK;
        }

        /// <summary>As the cards made from a message: only a message that names its mail (CardMailInfo.IsValid).</summary>
        private static bool CanCreateCard(MessageBaseVM messageVM) => messageVM.CreateCardMailInfo()?.IsValid() == true;

        /// <summary>Tells the view's host about the page's message (its menu, its related thread).</summary>
        private ApiResult RaiseMessageEvent(EventHandler<MessageBaseVM> handler, ApiParams param)
        {
            var messageVM = FindMessageVM(param);
            if (messageVM != null)
                handler?.Invoke(this, messageVM);
            return ApiResult.OK;
        }

        private void RunUIAction(Action action) => Dispatcher.BeginInvoke(action);

        /// <summary>Runs a page's action; its failure is shown to the user, the page has its answer already.</summary>
        private async Task InvokeUserAction(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                Jaldevo.Common.Windows.JaldevoBox.ShowCheckList(ex.Message);
            }
        }

        private static MessageBaseVM FindMessageVM(RefreshData data, MessageIdRequestObj request) => data.GetMessageVM(request?.Id);

        private static MessageBaseVM FindMessageVM(RefreshData data, MessageCreateCardRequestObj request) => data.GetMessageVM(request?.Id);

        private static MessageBaseVM FindMessageVM(RefreshData data, MessageAttachmentRequestObj request) => data.GetMessageVM(request?.Id);

        private static MessageBaseVM FindMessageVM(RefreshData data, MessageReplyScheduleRequestObj request) => data.GetMessageVM(request?.Id);

        private MessageBaseVM FindMessage(string sectionId) => currentData?.GetMessageVM(sectionId);

        private RefreshData GetRefreshData(MessageBaseVM messageVM, bool enableThreadView, RefreshDataMenuMode menuMode)
            => new MessageRefreshData(messageVM, enableThreadView, menuMode);

        private RefreshData GetRefreshData(CirculationMemberVM memberVM) => new CirculationRefreshData(memberVM);

        private static IEnumerable<MessageBaseVM> GetMessageBaseVMs(CirculationMemberVM memberVM) => memberVM.MessageList;

        private Task<ApiResult> _RefreshData(RefreshData data) => RequestRefresh(data);

        private Task<ApiResult> SendRefreshRequest(RefreshData refreshData, string mode) => GetMessageContext(refreshData, mode);

        /// <summary>A refresh that the view forces: the shown message's context again, marked as a refresh.</summary>
        private Task<ApiResult> StartRefresh(RefreshData refreshData)
        {
            refreshData.IsRefreshPending = false;
            return GetMessageContext(refreshData, RefreshMode);
        }

        private const string RefreshMode = "refresh";

        /// <summary>
        /// Registers the message and the rest of its thread as sections of the page, and gives the
        /// message's section, by which the page asks for its body and its actions.
        /// </summary>
        private string GetThreadContext(RefreshData refreshData, MessageBaseVM latestMessage)
        {
            foreach (var threadMessage in refreshData.EnableThreadView ? latestMessage.ThreadMessageList.ToList() : new List<MessageBaseVM>())
                refreshData.AddMessageVM(GetSectionId(threadMessage), threadMessage);
            var sectionId = GetSectionId(latestMessage);
            refreshData.AddMessageVM(sectionId, latestMessage);
            return sectionId;
        }

        private static string GetSectionId(MessageBaseVM messageVM) => "messageContent_" + messageVM.GetHappenNo();

        /// <summary>The message as the page shows it: headers, marks, memo and attachments.</summary>
        private MessageResponseObj BuildContextResponseData(string threadContext, MessageBaseVM messageVM, bool expanded, RefreshDataMenuMode menuMode)
        {
            var mail = messageVM as MailMessageVM;
            var body = messageVM.GetMailMessageBody();
            return new MessageResponseObj
            {
                Id = threadContext,
                MessageType = messageVM.GetType().Name,
                Subject = messageVM.Subject,
                From = mail?.From ?? body?.From,
                FromDetail = ConvertToMessageMailFrom(this, messageVM),
                To = mail?.To,
                Cc = mail?.Cc,
                Date = (mail?.ReceivedDate ?? (messageVM as LanvaNo.ViewModel.Project.ProjectMessageVM)?.Model.Date)?.ToString("yyyy-MM-dd HH:mm"),
                Starred = mail?.Flagged ?? false,
                HasRead = mail?.IsRead ?? true,
                HasAttachments = body?.Attachments.Count > 0,
                HasMemo = !string.IsNullOrEmpty(messageVM.Memo),
                Memo = messageVM.Memo,
                HasCards = messageVM.CardItems.Count > 0,
                Expanded = expanded,
                MenuMode = menuMode.ToString(),
                Attachments = body?.Attachments.Select(a => new MessageAttachmentResponseObj { Name = a.Name, Size = a.Size }).ToList(),
                Card = new MessageCardResponseObj { Items = messageVM.CardItems.Select(Convert).ToList() },
            };
        }

        /// <summary>Messages added to the shown thread (or a member's mails) go to the page at their place.</summary>
        private void Data_ThreadMessageCollectionChanged(object sender, ThreadMessageCollectionChangedEventArgs e)
        {
            if (sender is not RefreshData data) return;
            ExecuteGenericScript(BrowserControlRequests.ReceiveData, new ThreadMessageInsertResponseObj
            {
                Index = e.InsertIndex,
                ThreadMessageCount = e.TotalCount,
                ThreadMessageList = e.ThreadMessages.Select(message => BuildContextResponseData(GetThreadContext(data, message), message, false, data.MenuMode)).ToList(),
            });
        }

        /// <summary>The body that the page shows again once it was read anew (another encoding).</summary>
        private static string UpdateBodyContent(RefreshData data, MessageBaseVM messageVM) => messageVM.GetMailMessageBody()?.Html;

        private static string ConvertToResponseObj(MailMessageBrowserControl control, MessageBaseVM messageVM) => GetSectionId(messageVM);

        private static object ConvertToResponseObj(MailMessageBrowserControl control, MessageBaseVM messageVM, string html)
            => new { Id = GetSectionId(messageVM), Content = html };

        private static MessageFlagsResponseObj ConvertToMessageFlagResponseObj(MailMessageBrowserControl control, MessageBaseVM messageVM)
        {
            var mail = messageVM as MailMessageVM;
            return new MessageFlagsResponseObj
            {
                Id = GetSectionId(messageVM),
                HasRead = mail?.IsRead ?? true,
                Starred = mail?.Flagged ?? false,
                HasMemo = !string.IsNullOrEmpty(messageVM.Memo),
                HasCards = messageVM.CardItems.Count > 0,
            };
        }

        private static string ConvertToMessageAlarmText(MessageBaseVM messageVM) => messageVM.Alarm;

        private static MessageFromResponseObj ConvertToMessageMailFrom(MailMessageBrowserControl control, MessageBaseVM messageVM)
        {
            var mail = messageVM as MailMessageVM;
            // A project's mail has its sender in the body it was read with.
            var from = mail != null ? mail.Message?.From.Mailboxes.FirstOrDefault()
                : MimeKit.InternetAddressList.TryParse(messageVM.MailBody?.From ?? "", out var list) ? list.Mailboxes.FirstOrDefault() : null;
            return new MessageFromResponseObj
            {
                DisplayName = from?.Name ?? mail?.MailHeader.From?.DisplayName,
                OriginalName = from?.Name,
                Email = from?.Address ?? mail?.FromEmailAddress,
            };
        }

        /// <summary>A card made from the message, as the page lists it.</summary>
        private MessageCardItemResponseObj Convert(ICardItem card) => new MessageCardItemResponseObj
        {
            Type = card.Type.ToString(),
            VesselName = (card as Types.Card.Tonnage.TonnageItem)?.VesselName,
            CargoName = (card as Types.Card.Cargo.CargoItem)?.CargoName,
            Account = (card as Types.Card.Tc.TcItem)?.Account,
            Details = (card as Types.Card.Tonnage.TonnageItem)?.Details ?? (card as Types.Card.Cargo.CargoItem)?.Details ?? (card as Types.Card.Tc.TcItem)?.Details,
        };

        /// <summary>A zoom kept as a percentage (the layout's) as the browser's factor.</summary>
        private static double ConvertToDocumentZoomFactor(double zoom) => zoom > 10 ? zoom / 100 : zoom;

        /// <summary>Reads the memo from the store again before it is edited.</summary>
        private static void EnsureMemoLoaded(MailMessageVM message) => MailStore.Active.Memos.TryGetValue(message.GetHappenNo(), out _);

        /// <summary>Shows the message's new memo and marks on the page.</summary>
        private void RefreshMessage(MessageBaseVM message)
        {
            ExecuteGenericScript(BrowserControlRequests.UpdateMessageFlag, ConvertToMessageFlagResponseObj(this, message));
            ExecuteGenericScript(BrowserControlRequests.UpdateMemo, new MessageMemoResponseObj { Id = GetSectionId(message), Memo = message.Memo });
        }

        private static bool IsScheduleOfMessage(MailMessageVM message, Ical.Net.Calendar schedule) => schedule != null && schedule.Events.Count > 0;

        private static Task<bool> SendScheduleReplyAsync(MailAccount ownerAccount, IEnumerable<MailAccount> onlineAccounts, MailMessageVM message, Ical.Net.Calendar schedule, ScheduleReplyStatus status)
            => MailMessageAgendaReplyUtility.SendReplyAsync(ownerAccount, schedule, status);

        private static Task SendScheduleCommitAsync(MailAccount ownerAccount, MailMessageVM message, Ical.Net.Calendar schedule)
            => MailMessageAgendaReplyUtility.CommitToScheduleAsync(schedule);

        public abstract partial class RefreshData
        {
            /// <summary>The message that the data was made for; null for a member's mails.</summary>
            public MessageBaseVM messageVM;

            public abstract MessageBaseVM GetDefaultMessage();

            public abstract MessageBaseVM GetLatestMessage();

            public abstract bool HasThreadMessages();

            public abstract Task<(SortedObservableCollection<MessageBaseVM>, int)> LoadThreadMessages();

            public abstract Task FetchMoreThreadMessages();

            /// <summary>The message that the page shows expanded.</summary>
            public virtual MessageBaseVM LastMessage => GetLatestMessage();

            /// <summary>A refresh that the page has to make now, before anything else.</summary>
            public bool IsRefreshRequired { get; set; }

            /// <summary>A refresh waiting for the page, and whether it is to be made even when the page did not ask.</summary>
            public bool IsRefreshPending { get; set; }

            public bool IsRefreshForced { get; set; }

            /// <summary>False once the data is no longer shown.</summary>
            public bool IsAvailable => IsValid();

            public RefreshDataMenuMode ContextOptions => MenuMode;
        }

        public partial class CirculationRefreshData
        {
            private readonly CirculationMemberVM memberVM;

            public override MessageBaseVM LastMessage => memberVM.MessageList.LastOrDefault();
        }
    }
}
