using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Card;
using MailKit;
using MailKit.Search;
using MimeKit;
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

        /// <summary>The list's rows: the header items and the headers that tell a message's importance.</summary>
        private static readonly FetchRequest ListRequest = new FetchRequest(HeaderItems, new[] { HeaderId.Importance, HeaderId.XPriority });

        /// <summary>
        /// The messages from offset to offset + count of the folder, newest first, and how many
        /// there are in all; text (anywhere in the message), since (arrival date) and the search
        /// box's filters (its words, starred, read or unread, a memo, cards, a label, arrived
        /// before a day) narrow them.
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
                    query = query.And(ToQuery(filter, account, folderFullName));
                // UIDs grow as messages arrive in the folder: the highest is the newest.
                var uids = (await folder.SearchAsync(query)).Reverse().ToList();
                var page = uids.Skip(offset).Take(count).ToList();
                if (page.Count == 0)
                    return (uids.Count, new List<MailMessageHeader>());
                var summaries = await folder.FetchAsync(page, ListRequest);
                var headers = summaries.OrderBy(summary => page.IndexOf(summary.UniqueId)).Select(ToHeader).ToList();
                return (uids.Count, headers);
            });
        }

        /// <summary>
        /// The IMAP condition of one of the search box's filters: each of its words in the message
        /// (or in its sender, recipients, subject or body), none of them in its subject or body
        /// (Exclusion, as a rule reads it), the star, the read state ("true":
        /// read), a memo or a card that this program keeps for the message, a label (a keyword),
        /// the end day (a tick count, the next day's start); All for the others, which the start
        /// date covers or nothing holds.
        /// </summary>
        private static SearchQuery ToQuery(MailFilter filter, MailAccount account, string folderFullName) => filter.FilterType switch
        {
            MailFilterType.All => EachWord(filter.Text, SearchQuery.MessageContains),
            MailFilterType.From => EachWord(filter.Text, SearchQuery.FromContains),
            MailFilterType.To => EachWord(filter.Text, SearchQuery.ToContains),
            MailFilterType.Subject => EachWord(filter.Text, SearchQuery.SubjectContains),
            MailFilterType.Body => EachWord(filter.Text, SearchQuery.BodyContains),
            MailFilterType.Exclusion => EachWord(filter.Text, word => SearchQuery.Not(SearchQuery.SubjectContains(word).Or(SearchQuery.BodyContains(word)))),
            MailFilterType.HasFlag => SearchQuery.Flagged,
            MailFilterType.HasRead => filter.Text == "true" ? SearchQuery.Seen : SearchQuery.NotSeen,
            MailFilterType.HasMemo => WithMemo(account, folderFullName),
            MailFilterType.HasCards => AnyOf(CardManager.Current?.Invoke()?.GetMailRecords(new CardMailInfo { AccountSid = account.Sid })
                .Select(card => card.MailMessageId).Distinct().Select(id => SearchQuery.HeaderContains("Message-ID", id)) ?? Enumerable.Empty<SearchQuery>()),
            MailFilterType.Label => SearchQuery.HasKeyword(filter.Text),
            MailFilterType.BeforeTime => SearchQuery.DeliveredBefore(new DateTime(long.Parse(filter.Text))),
            _ => SearchQuery.All,
        };

        private static SearchQuery EachWord(string text, Func<string, SearchQuery> contains)
            => (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Aggregate(SearchQuery.All, (query, word) => query.And(contains(word)));

        /// <summary>No message.</summary>
        private static readonly SearchQuery None = SearchQuery.Not(SearchQuery.All);

        /// <summary>Any of the conditions; none: no message.</summary>
        private static SearchQuery AnyOf(IEnumerable<SearchQuery> queries) => queries.DefaultIfEmpty(None).Aggregate((any, query) => any.Or(query));

        /// <summary>The folder's messages that have a memo (kept by account, folder and message id: MailMessageVM.GetHappenNo).</summary>
        private static SearchQuery WithMemo(MailAccount account, string folderFullName)
        {
            var prefix = account.Sid + "/" + folderFullName + "/";
            var uids = Types.Mail.MailStore.Active.Memos.Keys.Where(key => key.StartsWith(prefix, StringComparison.Ordinal))
                .Select(key => uint.TryParse(key.Substring(prefix.Length), out var uid) ? uid : 0).Where(uid => uid > 0).Select(uid => new UniqueId(uid)).ToList();
            return uids.Count == 0 ? None : SearchQuery.Uids(uids);
        }

        /// <summary>The importance that the list marks: the Importance header's, else the X-Priority's (Highest to Lowest).</summary>
        private static string PriorityOf(HeaderList headers)
        {
            var message = new MimeMessage();
            foreach (var header in headers ?? new HeaderList())
                message.Headers.Add(header.Id, header.Value);
            return message.Importance != MessageImportance.Normal ? message.Importance.ToString() : message.XPriority.ToString();
        }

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
