/*
 * Tracks message view models for one refresh of the mail browser and relays their change
 * notifications through events, with a cancellation token marking the refresh as live until
 * Dispose. The abstract base stores view models by section id and subscribes to each one as it is
 * added. On its first Dispose it cancels the token, unsubscribes, clears the store and drops all
 * event subscribers. MessageRefreshData wraps a single message view model, answers default, latest
 * and thread queries from its thread collection, and reports additions to that collection as
 * ThreadMessageCollectionChanged events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm.UI;
using Jaldevo.Common.Constants;
using Jaldevo.Common.Constants.Message;
using LanvaNo.Extensions;
using LanvaNo.Services;
using LanvaNo.ViewModel;
using Jaldevo.Types;

namespace LanvaNo.Controls.Mail;

public partial class MailMessageBrowserControl
{
    public abstract partial class RefreshData : IDisposable
    {
        public event EventHandler<ThreadMessageCollectionChangedEventArgs> ThreadMessageCollectionChanged;

        /// <summary>
        /// The dictionary and token are created before the thread-view and menu-mode setup calls,
        /// so those calls already find them in place.
        /// </summary>
        public RefreshData(bool enableTheradView, RefreshDataMenuMode menuMode)
        {
            messageDictionary = new Dictionary<string, MessageBaseVM>();
            tokenSource = new CancellationTokenSource();
            EnableThreadView(enableTheradView);
            InitRefreshMenuMode(menuMode);
        }

        /// <summary>
        /// Reads as false once the token has been cancelled, which Dispose uses to run its cleanup
        /// only once.
        /// </summary>
        public bool IsValid()
        {
            return !tokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// The first view model stored for a section id wins. A duplicate id returns false and is
        /// not subscribed, so each stored view model has exactly one pair of handlers, which
        /// Dispose later removes.
        /// </summary>
        public bool AddMessageVM(string sectionId, MessageBaseVM messageVM)
        {
            if (!messageDictionary.ContainsKey(sectionId))
            {
                messageDictionary[sectionId] = messageVM;

                messageVM.PropertyChanged += MessageVm_PropertyChanged;
                messageVM.CardItemChanged += MessageVM_CardItemChanged;
                return true;
            }

            return false;
        }

        private void MessageVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var messageBaseVm = sender as MessageBaseVM;
            RefreshMessageItemChanged?.Invoke(messageBaseVm, e);
        }

        private void MessageVM_CardItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var messageBaseVm = sender as MessageBaseVM;
            RefreshMessageCardItemChanged?.Invoke(messageBaseVm, e);
        }

        public MessageBaseVM GetMessageVM(string sectionId)
        {
            return messageDictionary.TryGetValue(sectionId, out var value) ? value : null;
        }

        /// <summary>
        /// Blocks a thread-pool thread, not the caller, until every non-null task ends. A null
        /// array completes at once. A faulted task makes Wait throw, which faults the returned
        /// task.
        /// </summary>
        public Task WhenAllIfValid(params Task[] tasks)
        {
            return Task.Run(() =>
            {
                if (tasks != null)
                {
                    Task.WhenAll(tasks.Where(p => p != null)).Wait();
                }
            });
        }

        public virtual void Dispose()
        {
            if (IsValid())
            {
                var cancelToken = tokenSource;
                cancelToken.SafeCancel();

                // Handlers are detached from every stored view model before the clear, so a model
                // that outlives this object no longer calls back into it.
                var tempMessageDictionary = messageDictionary;

                foreach (var item in tempMessageDictionary.Values)
                {
                    item.PropertyChanged -= MessageVm_PropertyChanged;
                    item.CardItemChanged -= MessageVM_CardItemChanged;
                }

                tempMessageDictionary.Clear();

                RefreshMessageCardItemChanged = null;
                RefreshMessageItemChanged = null;
                ThreadMessageCollectionChanged = null;
            }
        }

        protected void RaiseThreadMessageCollectionChangedEvent(ThreadMessageCollectionChangedEventArgs e)
        {
            ThreadMessageCollectionChanged?.Invoke(this, e);
        }
    }

    public partial class MessageRefreshData : RefreshData
    {
        public MessageRefreshData(MessageBaseVM messageVM, bool enableTheradView, RefreshDataMenuMode menuMode) : base(enableTheradView, menuMode)
        {
            this.messageVM = messageVM;
            messageVM.ThreadMessageCollection.CollectionChanged += ThreadMessageList_CollectionChanged;
        }

        /// <summary>
        /// Only additions are forwarded; removals, moves and resets raise nothing. For example,
        /// adding 2 items to a collection of 3 reports those 2 items with a count of 5, because the
        /// count is read after the change.
        /// </summary>
        private void ThreadMessageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.RaiseThreadMessageCollectionChangedEvent(new ThreadMessageCollectionChangedEventArgs
                {
                    Action = e.Action,
                    NewItems = e.NewItems.OfType<MessageBaseVM>().ToList(),
                    ThreadMessageCount = messageVM.ThreadMessageCollection.Count,
                    DefaultMessageId = messageVM.Id,
                });
            }
        }

        public override MessageBaseVM GetDefaultMessage()
        {
            return messageVM;
        }

        /// <summary>
        /// Falls back to the wrapped message when it has no thread messages or the collection's
        /// first entry is null.
        /// </summary>
        public override MessageBaseVM GetLatestMessage()
        {
            if (messageVM.HasThreadMessages())
            {
                var message = messageVM.ThreadMessageCollection.FirstOrDefault();
                return message ?? this.GetDefaultMessage();
            }

            return this.GetDefaultMessage();
        }

        public override bool HasThreadMessages()
        {
            return messageVM.HasThreadMessages();
        }

        /// <summary>
        /// Returns the live collection itself, not a copy, together with its count at the moment
        /// the task runs.
        /// </summary>
        public override Task<(SortedObservableCollection<MessageBaseVM>, int)> LoadThreadMessages()
        {
            return Task.Run(() =>
            {
                var vm = messageVM.ThreadMessageCollection;
                return (vm, vm.Count);
            });
        }

        public override Task FetchMoreThreadMessages()
        {
            return Task.Run(() =>
            {
            });
        }

        /// <summary>
        /// The thread-collection handler is removed even when the base cleanup has already run, and
        /// removing it a second time has no effect.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            messageVM.ThreadMessageCollection.CollectionChanged -= ThreadMessageList_CollectionChanged;
        }
    }
}
