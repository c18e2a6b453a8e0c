using Jaldevo.App.Web;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.Web.API
{
    /// <summary>
    /// The import window's calls for one mail account: the addresses that its messages hold, read
    /// from its IMAP server, and the chosen ones added to the address book.
    /// </summary>
    public class MessageAPI
    {
        private readonly MailAccount account;
        private readonly AddressBookVM addressBook;

        public MessageAPI(MailAccount account, AddressBookVM addressBook)
        {
            this.account = account;
            this.addressBook = addressBook;
        }

        /// <summary>
        /// The senders and recipients of the messages in the account's folders, each address once
        /// (ignoring case) with the first name given to it, the account's own address left out;
        /// the page lists them as MailAddressItemObj.
        /// </summary>
        public async Task<ApiResult> ContactImportFromCenter()
        {
            var addresses = new Dictionary<string, MailAddressItemObj>(StringComparer.OrdinalIgnoreCase);
            foreach (var folder in await MailService.Instance.GetFoldersAsync(account))
            {
                if (!folder.ItemUsable || folder.MessageCount == 0)
                    continue;
                foreach (var message in await MailService.Instance.GetMessagesAsync(account, folder.FullName))
                {
                    foreach (var address in message.To.Prepend(message.From).Where(a => !string.IsNullOrWhiteSpace(a?.Email)))
                    {
                        if (string.Equals(address.Email, account.EmailAddress, StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (!addresses.TryGetValue(address.Email, out var item))
                            addresses[address.Email] = item = new MailAddressItemObj { mailAddress = address.Email };
                        if (string.IsNullOrWhiteSpace(item.name))
                            item.name = address.DisplayName;
                    }
                }
            }
            return ApiResult.Success(addresses.Values.OrderBy(item => item.mailAddress, StringComparer.OrdinalIgnoreCase).ToList());
        }

        /// <summary>Adds the chosen addresses as contacts of the group (of the address book when null); gives how many were new.</summary>
        public Task<int> ContactImportFromAccount(List<MailAddress> mailAddresses, int? contactGroupId)
            => addressBook.ImportMailAddresses(mailAddresses.Select(address => (address.Email, address.DisplayName)), contactGroupId);
    }
}
