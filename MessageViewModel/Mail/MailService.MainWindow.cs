using LanvaNo.Types.Mail;
using MailKit;
using MailKit.Search;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The mail service's part for the main window: a message that a query names, searched for in folders.</summary>
    public partial class MailService
    {
        /// <summary>The first of the folders (full names) that holds a message the query finds, with that message's header; null when none does.</summary>
        public Task<(string Folder, MailMessageHeader Header)?> FindMessageAsync(MailAccount account, IEnumerable<string> folderFullNames, SearchQuery query)
        {
            return WithImapAsync<(string, MailMessageHeader)?>(account, async client =>
            {
                foreach (var fullName in folderFullNames)
                {
                    var folder = await OpenAsync(client, fullName, FolderAccess.ReadOnly);
                    var uids = await folder.SearchAsync(query);
                    if (uids.Count > 0)
                        return (fullName, ToHeader((await folder.FetchAsync(uids.Take(1).ToList(), HeaderItems))[0]));
                }
                return null;
            });
        }
    }
}
