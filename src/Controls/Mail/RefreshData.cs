/*
 * Tracks message view models for one refresh of the mail browser, keyed by section id, and relays
 * their property and card-item changes through its own events, so listeners subscribe here once. A
 * cancellation token also serves as the validity flag. Dispose cancels it, detaches every handler,
 * clears the map and drops all subscribers. MessageRefreshData wraps a single message, also
 * listens to its thread list and reports additions as ThreadMessageCollectionChanged.
 */
using LanvaNo.ViewModel;
using Jaldevo.App.Controls;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail;

public partial class MailMessageBrowserControl : BrowserControlBase
{
    public abstract partial class RefreshData : IDisposable
    {
        /// <summary>
        /// Maps a section id to its view model. Only models stored here have their handlers
        /// detached in Dispose.
        /// </summary>
        private readonly Dictionary<string, MessageBaseVM> messageDictionary = new();
        private readonly CancellationTokenSource tokenSource = new();

        public bool EnableThreadView { get; set; }
        public RefreshDataMenuMode MenuMode { get; set; }
        public bool IsPrintMode { get; set; }

        public CancellationToken CancelToken => tokenSource.Token;
        public event Action<MessageBaseVM, System.ComponentModel.PropertyChangedEventArgs> MessagePropertyChanged;

        public event Action<MessageBaseVM, System.Collections.Specialized.NotifyCollectionChangedEventArgs> MessageCardItemChanged;

        public event EventHandler<ThreadMessageCollectionChangedEventArgs> ThreadMessageCollectionChanged;

        public RefreshData(
            bool enableTheradView, RefreshDataMenuMode menuMode)
        {
            MenuMode = menuMode;
            EnableThreadView = enableTheradView;
        }

        /// <summary>
        /// Stays true until Dispose cancels the token, so it also tells whether this instance is
        /// still in use.
        /// </summary>
        public bool IsValid()
            => !tokenSource.IsCancellationRequested;

        public bool AddMessageVM(string sectionId, MessageBaseVM messageVM)
        {
            // The first model for a section id wins. A duplicate returns false without
            // subscribing, so no handler is attached twice.
            if (!messageDictionary.ContainsKey(sectionId))
            {
                messageDictionary.Add(sectionId, messageVM);

                if (messageVM is INotifyPropertyChanged messageVmProperty)
                    messageVmProperty.PropertyChanged += MessageVm_PropertyChanged;

                messageVM.CardItemChanged += MessageVM_CardItemChanged;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The sender is cast with as, so a sender that is not a MessageBaseVM reaches listeners as
        /// null.
        /// </summary>
        private void MessageVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => MessagePropertyChanged?.Invoke(sender as MessageBaseVM, e);

        private void MessageVM_CardItemChanged(object sender, NotifyCollectionChangedEventArgs e)
            => MessageCardItemChanged?.Invoke(sender as MessageBaseVM, e);

        public MessageBaseVM GetMessageVM(string sectionId)
            => messageDictionary.TryGetValue(sectionId, out var model) ? model : default;

        /// <summary>
        /// Blocks a pool thread on WaitAll. Once Dispose cancels the token, the wait throws
        /// OperationCanceledException instead of finishing.
        /// </summary>
        public async Task WhenAllIfValid(params Task[] tasks)
            => await Task.Run(() => Task.WaitAll(tasks, CancelToken));

        public virtual void Dispose()
        {
            // The validity check makes a second Dispose call do nothing here.
            if (IsValid())
            {
                tokenSource.Cancel();

                foreach (var i in messageDictionary.Values)
                {
                    if (i is INotifyPropertyChanged propertyChanged)
                        propertyChanged.PropertyChanged -= MessageVm_PropertyChanged;

                    i.CardItemChanged -= MessageVM_CardItemChanged;
                }

                messageDictionary.Clear();
                // Nulling the events drops outside subscribers, so this object no longer keeps
                // them reachable.
                ThreadMessageCollectionChanged = null;
                MessagePropertyChanged = null;
                MessageCardItemChanged = null;
            }
        }

        protected void RaiseThreadMessageCollectionChangedEvent(ThreadMessageCollectionChangedEventArgs e)
            => ThreadMessageCollectionChanged?.Invoke(this, e);
    }

    public partial class MessageRefreshData : RefreshData
    {
        public MessageRefreshData(
            MessageBaseVM messageVM,
            bool enableTheradView,
            RefreshDataMenuMode menuMode)
            : base(enableTheradView, menuMode)
        {
            this.messageVM = messageVM;
            messageVM.ThreadMessageList.CollectionChanged += ThreadMessageList_CollectionChanged;
        }

        private void ThreadMessageList_CollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // While the loading count is above one, additions are not reported.
            if (Volatile.Read(ref threadMessageLoadingCount) > 1)
                return;

            // Only Add is forwarded. For example, adding two messages at index 3 raises one event
            // with those two items, starting index 3 and the parent message's Order value.
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            var args = new ThreadMessageCollectionChangedEventArgs(
                [.. e.NewItems.OfType<MessageBaseVM>()],
                e.NewStartingIndex,
                messageVM.Order.Value);

            RaiseThreadMessageCollectionChangedEvent(args);
        }

        public override MessageBaseVM GetDefaultMessage()
            => messageVM;

        public override MessageBaseVM GetLatestMessage()
        {
            // For the first message of a thread, the first entry of the thread list counts as the
            // latest. An empty list falls back to the message itself.
            if (messageVM.IsFirstMessage)
                return messageVM.ThreadMessageList.FirstOrDefault() ?? GetDefaultMessage();

            return GetDefaultMessage();
        }

        public override bool HasThreadMessages()
            => messageVM.IsFirstMessage;

        public override void Dispose()
        {
            // The base runs first, cancelling the token and clearing subscribers before the
            // thread-list handler is detached.
            base.Dispose();
            messageVM.ThreadMessageList.CollectionChanged -= ThreadMessageList_CollectionChanged;
        }
    }
}
