using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.Api.Contacts.Manager
{
    /// <summary>The address book as the contact import writes to it.</summary>
    public class AppContactManager
    {
        private readonly AddressBookVM addressBook = new AddressBookVM();

        /// <summary>Whether a contact other than exceptId has the e-mail address.</summary>
        public Task<bool> ExistsUserAsync(string email, int exceptId) => addressBook.ExistsEmail(email, exceptId);

        /// <summary>Adds the contact into the group, or updates the contact with its id; shouldFocus asks the page to show it.</summary>
        public Task<Contact> InsertOrUpdateOrgUserAsync(Contact contact, int? groupId, bool shouldFocus)
            => ContactManager.Instance.SaveContactAsync(contact, groupId, shouldFocus);

        /// <summary>The e-mail addresses that the address book holds, compared ignoring case.</summary>
        public async Task<HashSet<string>> GetDefaultEmailAsync()
        {
            await ContactManager.Instance.LoadAsync();
            return new HashSet<string>(ContactManager.Instance.Contacts.Select(contact => contact.Pid), StringComparer.OrdinalIgnoreCase);
        }
    }
}
