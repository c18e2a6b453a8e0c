using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A folder's message list: newest first, a page at a time as the list scrolls, and the search
    /// in the folder (a text anywhere in the message, and the arrival date it starts from).
    /// </summary>
    public partial class MailFolderVM
    {
        public const int PageSize = 50;

        private int totalMessageCount;
        private bool isFetching;
        private string searchText;
        private DateTime? searchSince;

        /// <summary>The messages fetched so far, newest first.</summary>
        public ObservableCollection<MessageBaseVM> ThreadMessages { get; } = new ObservableCollection<MessageBaseVM>();

        /// <summary>How many messages the list has in all (those that meet the search in search mode).</summary>
        public int TotalMessageCount { get => totalMessageCount; private set => SetProperty(ref totalMessageCount, value); }

        public bool IsFetching { get => isFetching; private set => SetProperty(ref isFetching, value); }

        public bool IsSearchMode => !string.IsNullOrEmpty(searchText) || searchSince != null;

        /// <summary>Reads the first page of the folder's messages again.</summary>
        public async Task LoadMessagesAsync()
        {
            ThreadMessages.Clear();
            TotalMessageCount = 0;
            await FetchMoreMessages(PageSize);
        }

        /// <summary>Adds the next count messages to the list.</summary>
        public async Task FetchMoreMessages(int count)
        {
            if (IsFetching)
                return;
            IsFetching = true;
            try
            {
                var (total, headers) = await MailService.Instance.GetMessagePageAsync(Account.MailAccount, FullName, ThreadMessages.Count, count, searchText, searchSince);
                TotalMessageCount = total;
                foreach (var header in headers.Where(header => !ThreadMessages.OfType<MailMessageVM>().Any(message => message.Sid == header.Sid)))
                    ThreadMessages.Add(new MailMessageVM(header, this));
            }
            finally
            {
                IsFetching = false;
            }
        }

        /// <summary>Lists only the messages that hold the text and arrived on or after since.</summary>
        public Task SearchAsync(string text, DateTime? since)
        {
            searchText = text;
            searchSince = since;
            RaisePropertyChanged(nameof(IsSearchMode));
            return LoadMessagesAsync();
        }

        /// <summary>Lists all the folder's messages again.</summary>
        public Task UnsetSearchMode() => SearchAsync(null, null);

        /// <summary>Takes a message off the list (moved, deleted).</summary>
        internal void RemoveMessage(MailMessageVM message)
        {
            if (ThreadMessages.Remove(message))
                TotalMessageCount--;
            if (!message.MailHeader.Read)
                UnreadCount = Math.Max(0, UnreadCount - 1);
        }
    }
}
