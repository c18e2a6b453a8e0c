using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Jaldevo.App.Web;
using Jaldevo.App.Controls;
using LanvaNo.Converters;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using Jaldevo.Types;
using Newtonsoft.Json.Linq;
using LanvaNo;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailMessageBrowserControl.xaml
    /// </summary>
    public partial class MailMessageBrowserControl : BrowserControlBase
    {

        /// <summary>
        /// 右側のメッセージ一覧に表示中のメッセージデータを管理するクラス
        /// </summary>
        public partial class MessageRefreshData : RefreshData
        {

            public int threadMessageLoadingCount;

            // Out of the build: this constructor and the three members below clash with RefreshData.cs,
            // whose form (message, thread view, menu mode) the callers use; see README, "Mail message view".
#if MESSAGE_MODE_REFRESH_DATA
            //
            //  ■ コンストラクタ
            //
            /// <summary>
            /// デフォルトコンストラクタ
            /// </summary>
            /// <param name="messageVM">メッセージのViewModel</param>
            public MessageRefreshData(MessageViewModel messageVM) : base(messageVM.MessageMode == MessageMode.Thread ? true : false, RefreshDataMenuMode.Basic)
            {
                this.messageVM = messageVM;
            }

            //
            //  ■ メソッド
            //

            /// <summary>
            /// デフォルトメッセージを取得する
            /// </summary>
            /// <returns>
            /// IsDefault．
            /// </returns>
            public override MessageBaseVM GetDefaultMessage()
            {
                // Throws InvalidOperationException when no thread message has IsDefault set,
                // including when the list is empty.
                return ThreadMessages.First(message => message.IsDefault);
            }

            /// <summary>
            /// 最新の状況がわかるメッセージを取得する
            /// </summary>
            /// <returns>
            /// 最新のスレッドメッセージ
            /// </returns>
            public override MessageBaseVM GetLatestMessage()
            {
                return messageVM.LastThreadMessage;
            }

            /// <summary>
            /// スレッドデータが存在するかどうか
            /// </summary>
            /// <returns>
            /// スレッドデータが存在していればtrue, なければfalse．
            /// </returns>
            public override bool HasThreadMessages()
            {
                return true;
            }
#endif

            /// <summary>
            /// スレッドメッセージ一覧を管理するList<MessageBaseVM>．
            /// スレッドメッセージ数分のデータが返却される．
            /// </summary>
            /// <returns>
            /// スレッドメッセージ一覧を管理するList<MessageBaseVM>．
            /// </returns>
            public override async Task<(SortedObservableCollection<MessageBaseVM>, int)> LoadThreadMessages()
            {
                // The counter is changed with Interlocked so that concurrent loads each add and
                // remove exactly one; a non-zero value means at least one thread-message load is
                // still running.
                Interlocked.Increment(ref threadMessageLoadingCount);
                try
                {
                    await WhenAllIfValid(messageVM.LoadThreadMessages());
                }
                finally
                {
                    // Decrementing in finally keeps the count balanced even when the load throws,
                    // so the counter cannot stay above zero after a failed load.
                    Interlocked.Decrement(ref threadMessageLoadingCount);
                }
                // The serial number is narrowed to int with an unchecked cast, so a value beyond
                // int range would wrap rather than throw.
                return (messageVM.MessageList, (int)messageVM.LastThreadMessageSerialNo);
            }

            /// <summary>
            /// スレッドメッセージを追加で取得する
            /// </summary>
            /// <returns>
            /// なし
            /// </returns>
            public override async Task FetchMoreThreadMessages()
            {
                await WhenAllIfValid(messageVM.FetchMoreThreadMessages());
            }
        }

        /// <summary>
        /// 右側のメッセージ一覧に表示中の回覧データを管理するクラス
        /// </summary>
        public partial class CirculationRefreshData : RefreshData
        {
            public override void Dispose()
            {
                base.Dispose();
                // Detaching the handler here is what lets this object stop receiving additions
                // from the member's list; without it the list keeps a reference to this instance
                // after disposal.
                memberVM.MessageList.CollectionChanged -= MessageList_CollectionChanged;
            }

            public CirculationRefreshData(CirculationMemberVM memberVM) : base(true, RefreshDataMenuMode.Basic)
            {
                this.memberVM = memberVM;
                // Subscribing in the constructor means every row later added to the member's list
                // is forwarded to the displayed thread messages.
                memberVM.MessageList.CollectionChanged += MessageList_CollectionChanged;
            }

            private void MessageList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
            {
                // Only additions are forwarded; removals, moves, replacements and resets are
                // ignored here.
                if (e.Action != NotifyCollectionChangedAction.Add) return;
                
                // 行の追加が行われた際は、表示用のthreadMessagesにも追加する処理を送る
                var addMessageList = e.NewItems.OfType<MessageBaseVM>().ToList();
                // The member's MessageRowId is passed as the total count, and NewStartingIndex is
                // the insert position; it can be -1 when the raiser did not supply an index.
                RaiseThreadMessageCollectionChangedEvent(new ThreadMessageCollectionChangedEventArgs(addMessageList, e.NewStartingIndex, memberVM.MessageRowId));
            }

            /// <summary>
            /// デフォルトメッセージを取得する
            /// </summary>
            /// <returns>
            /// IsDefault．
            /// </returns>
            public override MessageBaseVM GetDefaultMessage()
            {
                // Throws InvalidOperationException when the member's list is empty.
                return memberVM.MessageList.First();
            }

            /// <summary>
            /// 最新の状況がわかるメッセージを取得する
            /// </summary>
            /// <returns>
            /// 最新のスレッドメッセージ
            /// </returns>
            public override MessageBaseVM GetLatestMessage()
            {
                return LastMessage;
            }

            /// <summary>
            /// スレッドデータが存在するかどうか
            /// </summary>
            /// <returns>
            /// スレッドデータが存在していればtrue, なければfalse．
            /// </returns>
            public override bool HasThreadMessages()
            {
                return true;
            }

            /// <summary>
            /// スレッドメッセージ一覧を管理するList<MessageBaseVM>．
            /// スレッドメッセージ数分のデータが返却される．
            /// </summary>
            /// <returns>
            /// スレッドメッセージ一覧を管理するList<MessageBaseVM>．
            /// </returns>
            public override Task<(SortedObservableCollection<MessageBaseVM>, int)> LoadThreadMessages()
            {
                // No loading happens here; the member's current list and its MessageRowId are
                // returned as an already completed task.
                return Task.FromResult<(SortedObservableCollection<MessageBaseVM>, int)>((memberVM.MessageList, memberVM.MessageRowId));
            }

            public override async Task FetchMoreThreadMessages()
            {
                // Requests a further batch of 1800 rows from the member.
                await WhenAllIfValid(memberVM.FetchRows(1800));
            }
        }

        /// <summary>
        /// スレッドデータが追加されたときのイベントハンドラーの引数
        /// </summary>
        public class ThreadMessageCollectionChangedEventArgs : EventArgs
        {

            public List<MessageBaseVM> ThreadMessages { get; private set; }
            public int InsertIndex { get; private set; }
            public int TotalCount { get; private set; }


            /// <summary>
            /// 追加対象のリストを収めたインスタンスを作成する
            /// </summary>
            /// <param name="threadMessages">対象のメッセージ一覧</param>
            /// <param name="insertIndex">追加された位置</param>
            /// <param name="totalCount">スレッドの総件数</param>
            public ThreadMessageCollectionChangedEventArgs(List<MessageBaseVM> threadMessages, int insertIndex, int totalCount)
            {
                this.ThreadMessages = threadMessages;
                this.InsertIndex = insertIndex;
                this.TotalCount = totalCount;
            }
        }

        /// <summary>
        /// 表示中のデータの状態に応じて更新を要求する
        /// </summary>
        /// <param name="refreshData">表示中のデータ</param>
        /// <returns>
        /// 更新要求の結果
        /// </returns>
        private async Task<ApiResult> RequestRefresh(RefreshData refreshData)
        {
            // A required refresh always goes straight to the request, even when a forced refresh
            // is also pending.
            if (refreshData.IsRefreshRequired)
            {
                return await SendRefreshRequest(refreshData, "");
            }
            // Only a pending refresh that is also forced starts a refresh directly; every other
            // case falls through to the same request as the required case.
            if (refreshData.IsRefreshPending && refreshData.IsRefreshForced)
            {
                return await StartRefresh(refreshData);
            }
            return await SendRefreshRequest(refreshData, "");
        }

        /// <summary>
        /// 最新のメッセージからコンテキスト情報を作成する
        /// </summary>
        /// <param name="refreshData">表示中のデータ</param>
        /// <param name="mode">応答のモード</param>
        /// <returns>
        /// コンテキスト情報を収めた結果
        /// </returns>
        private async Task<ApiResult> GetMessageContext(RefreshData refreshData, string mode)
        {
            var latestMessage = refreshData.LastMessage;
            // The body is loaded first and awaited on its own, so members are fetched and the read
            // mark is set only after the body load completes.
            await refreshData.WhenAllIfValid(latestMessage.LoadMailBody(true));
            // Member fetching and marking as read run together, and both finish before
            // availability is checked.
            await refreshData.WhenAllIfValid(latestMessage.FetchMembers(), latestMessage.MarkAsRead());
            // Availability is checked after the awaits, so data that became unavailable during
            // loading yields a result with a null response instead of a context.
            if (!refreshData.IsAvailable)
            {
                return new ApiResult(null);
            }

            // The thread context is built from the same latest message whose body and members were
            // just loaded, so the response reflects that loaded state.
            string threadContext = GetThreadContext(refreshData, latestMessage);
            var response = new MessageContextResponseObj();
            response.Mode = mode;
            response.Data = BuildContextResponseData(threadContext, latestMessage, true, refreshData.ContextOptions);
            return new ApiResult(response);
        }
    }
}
