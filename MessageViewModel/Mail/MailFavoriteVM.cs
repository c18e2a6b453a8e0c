using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The tree's node of favourites, above the accounts; it shows while it holds one.</summary>
    public class MailFavoritesVM : ViewModelBase
    {
        public string Name => "Favourites";

        public ObservableCollection<MailFavoriteVM> SubFolders { get; } = new ObservableCollection<MailFavoriteVM>();
    }

    /// <summary>A favourite in the tree: its name and the folder whose mail it opens.</summary>
    public class MailFavoriteVM : ViewModelBase
    {
        public MailFavoriteVM(string name, MailFolderVM folder)
        {
            Name = name;
            Folder = folder;
        }

        public string Name { get; }

        public MailFolderVM Folder { get; }
    }

    /// <summary>
    /// A favourite that gathers one use from all the accounts that reach their servers: their
    /// Inboxes or Sent folders, or the starred, unread or carded mails of their folders (Trash and
    /// Junk left out); newest first, a page at a time. Each message stays in its own folder; the
    /// list shows the favourite as the first account's folder.
    /// </summary>
    public class MailAllAccountsFolderVM : MailFolderVM
    {
        private readonly MailVM mailVM;
        private readonly HashSet<MailFolderVM> followed = new HashSet<MailFolderVM>();

        public MailAllAccountsFolderVM(MailVM mailVM, MailFolderType type, string name) : base(new MailFolder { Name = name, Type = type }, null)
        {
            this.mailVM = mailVM;
        }

        public override MailAccountVM Account => mailVM?.MailAccounts.FirstOrDefault();

        public override async Task FetchMoreMessages(int count)
        {
            if (IsFetching)
                return;
            IsFetching = true;
            try
            {
                var (total, messages) = await GatherAsync(ThreadMessages.Count + count);
                TotalMessageCount = total;
                foreach (var message in messages.Where(message => !IsShown(message)))
                    ThreadMessages.Add(message);
            }
            finally
            {
                IsFetching = false;
            }
        }

        public override async Task ReceiveNewMessagesAsync()
        {
            if (IsFetching)
                return;
            IsFetching = true;
            try
            {
                var (total, messages) = await GatherAsync(PageSize);
                var arrived = messages.Where(message => !IsShown(message)).ToList();
                for (var i = 0; i < arrived.Count; i++)
                    ThreadMessages.Insert(i, arrived[i]);
                TotalMessageCount = total;
            }
            finally
            {
                IsFetching = false;
            }
        }

        private IEnumerable<MailFolderVM> Sources() => mailVM.MailAccounts.Where(account => account.IsActive).SelectMany(account =>
            FolderType is MailFolderType.Inbox or MailFolderType.Sent
                ? account.Descendants().Where(folder => folder.FolderType == FolderType).Take(1)
                : account.Descendants().Where(folder => folder.Folder.ItemUsable && folder.FolderType is not (MailFolderType.Trash or MailFolderType.Junk)));

        /// <summary>The newest count messages of all the sources together (the search's conditions and the use's own), and how many there are in all.</summary>
        private async Task<(int Total, List<MailMessageVM> Messages)> GatherAsync(int count)
        {
            var filters = new List<MailFilter>(searchFilters);
            var own = FolderType switch
            {
                MailFolderType.Starred => new MailFilter { FilterType = MailFilterType.HasFlag },
                MailFolderType.Unread => new MailFilter { FilterType = MailFilterType.HasRead, Text = "false" },
                MailFolderType.HasCards => new MailFilter { FilterType = MailFilterType.HasCards },
                _ => null,
            };
            if (own != null)
                filters.Add(own);
            var total = 0;
            var messages = new List<MailMessageVM>();
            foreach (var source in Sources().ToList())
            {
                var (sourceTotal, headers) = await MailService.Instance.GetMessagePageAsync(source.Account.MailAccount, source.FullName, 0, count, searchText, searchSince, filters);
                total += sourceTotal;
                messages.AddRange(headers.Select(header => new MailMessageVM(header, source)));
                if (followed.Add(source))
                {
                    source.MessageRemoved += Source_MessageRemoved;
                    source.GatheredBy.Add(this);
                }
            }
            return (total, messages.OrderByDescending(message => message.MailHeader.ReceivedDate).Take(count).ToList());
        }

        private bool IsShown(MailMessageVM message) => ThreadMessages.OfType<MailMessageVM>().Any(shown => shown.Folder == message.Folder && shown.Sid == message.Sid);

        /// <summary>A message moved or deleted from its folder leaves this list too.</summary>
        private void Source_MessageRemoved(MailMessageVM message)
        {
            var shown = ThreadMessages.OfType<MailMessageVM>().FirstOrDefault(item => item.Folder == message.Folder && item.Sid == message.Sid);
            if (shown != null && ThreadMessages.Remove(shown))
                TotalMessageCount--;
        }
    }
}
