using LanvaNo.Types.Mail;
using MailKit;
using MailKit.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The mail service's reading part: a folder's messages newest first, a page at a time,
    /// optionally only those that hold a text and arrived since a date, and a message's thread.
    /// </summary>
    public partial class MailService
    {
        private const MessageSummaryItems HeaderItems = MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope
            | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate | MessageSummaryItems.BodyStructure;

        /// <summary>
        /// The messages from offset to offset + count of the folder, newest first, and how many
        /// there are in all; text (anywhere in the message), since (arrival date) and the search
        /// box's filters (starred, read or unread, a label, arrived before a day) narrow them.
        /// </summary>
        public Task<(int Total, List<MailMessageHeader> Headers)> GetMessagePageAsync(MailAccount account, string folderFullName, int offset, int count, string text = null, DateTime? since = null, IEnumerable<MailFilter> filters = null)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadOnly);
                SearchQuery query = SearchQuery.All;
                if (!string.IsNullOrEmpty(text))
                    query = query.And(SearchQuery.MessageContains(text));
                if (since != null)
                    query = query.And(SearchQuery.DeliveredAfter(since.Value.Date));
                foreach (var filter in filters ?? Enumerable.Empty<MailFilter>())
                    query = query.And(ToQuery(filter));
                // UIDs grow as messages arrive in the folder: the highest is the newest.
                var uids = (await folder.SearchAsync(query)).Reverse().ToList();
                var page = uids.Skip(offset).Take(count).ToList();
                if (page.Count == 0)
                    return (uids.Count, new List<MailMessageHeader>());
                var summaries = await folder.FetchAsync(page, HeaderItems);
                var headers = summaries.OrderBy(summary => page.IndexOf(summary.UniqueId)).Select(ToHeader).ToList();
                return (uids.Count, headers);
            });
        }

        /// <summary>
        /// The IMAP condition of one of the search box's filters: the star, the read state ("true":
        /// read), a label (a keyword), the end day (a tick count, the next day's start); All for
        /// the others, which the text and the start date cover or the server does not hold.
        /// </summary>
        private static SearchQuery ToQuery(MailFilter filter) => filter.FilterType switch
        {
            MailFilterType.HasFlag => SearchQuery.Flagged,
            MailFilterType.HasRead => filter.Text == "true" ? SearchQuery.Seen : SearchQuery.NotSeen,
            MailFilterType.Label => SearchQuery.HasKeyword(filter.Text),
            MailFilterType.BeforeTime => SearchQuery.DeliveredBefore(new DateTime(long.Parse(filter.Text))),
            _ => SearchQuery.All,
        };

        /// <summary>The messages of the folder in the same thread as the given one (by their references), oldest first.</summary>
        public Task<List<MailMessageHeader>> GetThreadAsync(MailAccount account, string folderFullName, string sid)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadOnly);
                if (folder.Count == 0)
                    return new List<MailMessageHeader>();
                var summaries = await folder.FetchAsync(0, -1, HeaderItems | MessageSummaryItems.References);
                var bySid = summaries.ToDictionary(summary => summary.UniqueId.Id.ToString());
                foreach (var root in summaries.Thread(ThreadingAlgorithm.References))
                {
                    var members = Flatten(root).ToList();
                    if (members.Any(summary => summary.UniqueId.Id.ToString() == sid))
                        return members.OrderBy(summary => summary.InternalDate).Select(ToHeader).ToList();
                }
                return bySid.TryGetValue(sid, out var single) ? new List<MailMessageHeader> { ToHeader(single) } : new List<MailMessageHeader>();
            });
        }

        private static IEnumerable<IMessageSummary> Flatten(MessageThread thread)
        {
            var own = thread.Message != null ? new[] { thread.Message } : Enumerable.Empty<IMessageSummary>();
            return own.Concat(thread.Children.SelectMany(Flatten));
        }
    }
}
