using LanvaNo.Types.Mail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A folder's message list: newest first, a page at a time as the list scrolls, and the search
    /// in the folder (a text anywhere in the message, the arrival date it starts from, and the
    /// search box's other conditions).
    /// </summary>
    public partial class MailFolderVM
    {
        public const int PageSize = 50;

        private int totalMessageCount;
        private bool isFetching;
        private protected string searchText;
        private protected DateTime? searchSince;
        private protected List<MailFilter> searchFilters = new List<MailFilter>();

        /// <summary>The messages fetched so far, newest first.</summary>
        public ObservableCollection<MessageBaseVM> ThreadMessages { get; } = new ObservableCollection<MessageBaseVM>();

        /// <summary>How many messages the list has in all (those that meet the search in search mode).</summary>
        public int TotalMessageCount { get => totalMessageCount; private protected set => SetProperty(ref totalMessageCount, value); }

        public bool IsFetching { get => isFetching; private protected set => SetProperty(ref isFetching, value); }

        public bool IsSearchMode => !string.IsNullOrEmpty(searchText) || searchSince != null || searchFilters.Any();

        /// <summary>Reads the first page of the folder's messages again.</summary>
        public async Task LoadMessagesAsync()
        {
            ThreadMessages.Clear();
            TotalMessageCount = 0;
            await FetchMoreMessages(PageSize);
        }

        /// <summary>Adds the next count messages to the list.</summary>
        public virtual async Task FetchMoreMessages(int count)
        {
            if (IsFetching)
                return;
            IsFetching = true;
            try
            {
                var (total, headers) = await MailService.Instance.GetMessagePageAsync(Account.MailAccount, FullName, ThreadMessages.Count, count, searchText, searchSince, searchFilters);
                TotalMessageCount = total;
                foreach (var header in headers.Where(header => !ThreadMessages.OfType<MailMessageVM>().Any(message => message.Sid == header.Sid)))
                    ThreadMessages.Add(new MailMessageVM(header, this));
            }
            finally
            {
                IsFetching = false;
            }
        }

        /// <summary>
        /// Lists only the messages that hold the text, arrived on or after since and meet the
        /// filters' conditions (starred, read or unread, a label, arrived before a day).
        /// </summary>
        public Task SearchAsync(string text, DateTime? since, IEnumerable<MailFilter> filters = null)
        {
            searchText = text;
            searchSince = since;
            searchFilters = filters?.ToList() ?? new List<MailFilter>();
            RaisePropertyChanged(nameof(IsSearchMode));
            return LoadMessagesAsync();
        }

        /// <summary>Lists all the folder's messages again.</summary>
        public Task UnsetSearchMode() => SearchAsync(null, null);

        /// <summary>Puts the messages that arrived since the list was read at its top (receiving mail).</summary>
        public virtual async Task ReceiveNewMessagesAsync()
        {
            if (IsFetching)
                return;
            IsFetching = true;
            try
            {
                var (total, headers) = await MailService.Instance.GetMessagePageAsync(Account.MailAccount, FullName, 0, PageSize, searchText, searchSince, searchFilters);
                var shown = ThreadMessages.OfType<MailMessageVM>().Select(message => message.Sid).ToList();
                var arrived = headers.Where(header => !shown.Contains(header.Sid)).ToList();
                for (var i = 0; i < arrived.Count; i++)
                    ThreadMessages.Insert(i, new MailMessageVM(arrived[i], this));
                TotalMessageCount = total;
            }
            finally
            {
                IsFetching = false;
            }
        }

        /// <summary>Raised when a message of the folder leaves it (the favourites' lists that show it follow).</summary>
        internal event Action<MailMessageVM> MessageRemoved;

        /// <summary>Takes a message off the list (moved, deleted).</summary>
        internal void RemoveMessage(MailMessageVM message)
        {
            if (ThreadMessages.Remove(message))
                TotalMessageCount--;
            if (!message.MailHeader.Read)
                UnreadCount = Math.Max(0, UnreadCount - 1);
            MessageRemoved?.Invoke(message);
        }
    }
}
