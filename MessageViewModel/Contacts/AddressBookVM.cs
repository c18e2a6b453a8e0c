using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Contacts
{
    /// <summary>What a request about contacts is aimed at: a group with its members, or contacts alone.</summary>
    public class ContactTargets
    {
        public ContactGroup Group { get; set; }

        public List<Contact> Contacts { get; set; } = new List<Contact>();
    }

    /// <summary>A group and how many contacts it holds.</summary>
    public class ContactGroupCount
    {
        public ContactGroup Group { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// The address book's view model: contacts and groups listed, searched, added, edited and
    /// deleted, group members, and the contacts that a request picks. A group id of null means
    /// the whole address book.
    /// </summary>
    public class AddressBookVM : ViewModelBase
    {
        private ContactManager Manager => ContactManager.Instance;

        public LoadingStatus LoadingStatus => Manager.Status;

        /// <summary>Makes sure the address book is loaded, and that the group exists when one is named.</summary>
        public async Task LoadGroupAsync(int? groupId)
        {
            await Manager.LoadAsync();
            if (groupId.HasValue && FindGroup(groupId.Value) == null)
                throw new InvalidOperationException($"The contact group {groupId} does not exist.");
        }

        public Task RefreshAsync() => Manager.LoadAsync(reload: true);

        public async Task<ContactGroup> GetGroupById(int? groupId)
        {
            await Manager.LoadAsync();
            return groupId.HasValue ? FindGroup(groupId.Value) : null;
        }

        /// <summary>The contacts of the group, or of the whole address book.</summary>
        public async Task<List<Contact>> GetContacts(int? groupId)
        {
            await LoadGroupAsync(groupId);
            if (!groupId.HasValue)
                return Manager.Contacts.ToList();
            var members = FindGroup(groupId.Value).ContactIds;
            return Manager.Contacts.Where(contact => members.Contains(contact.Id)).ToList();
        }

        /// <summary>
        /// The contacts of the group (or address book) that meet every filter, sorted as the option
        /// says, from skip on and fetch of them (all when null), with how many were found in all.
        /// </summary>
        public async Task<ContactSearchResult> SearchContacts(ContactSearchOption option, int? groupId, int? skip, int? fetch)
        {
            IEnumerable<Contact> contacts = await GetContacts(groupId);
            foreach (var filter in option.Filters.Where(f => !string.IsNullOrWhiteSpace(f.Keyword)))
                contacts = contacts.Where(contact => Holds(contact, filter)).ToList();
            var order = string.IsNullOrEmpty(option.OrderBy) ? null
                : typeof(Contact).GetProperty(option.OrderBy, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (order != null)
                contacts = string.Equals(option.OrderDir, "desc", StringComparison.OrdinalIgnoreCase)
                    ? contacts.OrderByDescending(order.GetValue)
                    : contacts.OrderBy(order.GetValue);
            var found = contacts.ToList();
            var page = found.Skip(skip ?? 0);
            return new ContactSearchResult { Total = found.Count, Items = (fetch.HasValue ? page.Take(fetch.Value) : page).ToList() };
        }

        private static bool Holds(Contact contact, ContactFilter filter)
        {
            bool In(string text) => text != null && text.IndexOf(filter.Keyword.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            return filter.Type switch
            {
                ContactFilterType.Name => In(contact.Name),
                ContactFilterType.Email => In(contact.Pid),
                ContactFilterType.Company => In(contact.Company),
                ContactFilterType.Phone => In(contact.Phone),
                _ => In(contact.Name) || In(contact.Pid) || In(contact.Company) || In(contact.Phone),
            };
        }

        public async Task<Contact> GetContact(int contactId)
        {
            await Manager.LoadAsync();
            return Manager.Contacts.FirstOrDefault(contact => contact.Id == contactId);
        }

        /// <summary>
        /// The contacts that the ids name; with no ids and a group, the group with its members.
        /// </summary>
        public async Task<ContactTargets> GetContactTargets(List<int> contactIds, int? groupId)
        {
            if ((contactIds == null || contactIds.Count == 0) && groupId.HasValue)
                return new ContactTargets { Group = await GetGroupById(groupId), Contacts = await GetContacts(groupId) };
            await Manager.LoadAsync();
            var ids = contactIds ?? new List<int>();
            return new ContactTargets { Contacts = Manager.Contacts.Where(contact => ids.Contains(contact.Id)).ToList() };
        }

        /// <summary>Adds a contact, into the group when one is given; its e-mail address must be new.</summary>
        public async Task<Contact> CreateContact(Contact contact, int? groupId)
        {
            Validate(contact);
            if (await ExistsEmail(contact.Pid, 0))
                throw new InvalidOperationException($"A contact with the address {contact.Pid} exists already.");
            contact.Id = 0;
            return await Manager.SaveContactAsync(contact, groupId);
        }

        public async Task<Contact> UpdateContact(Contact contact)
        {
            Validate(contact);
            if (await GetContact(contact.Id) == null)
                throw new InvalidOperationException($"The contact {contact.Id} does not exist.");
            if (await ExistsEmail(contact.Pid, contact.Id))
                throw new InvalidOperationException($"A contact with the address {contact.Pid} exists already.");
            return await Manager.SaveContactAsync(contact, null);
        }

        public Task DeleteContacts(List<int> contactIds) => Manager.DeleteContactsAsync(contactIds);

        /// <summary>Whether another contact than the one with exceptId has the e-mail address (ignoring case).</summary>
        public async Task<bool> ExistsEmail(string email, int exceptId)
        {
            await Manager.LoadAsync();
            return Manager.Contacts.Any(contact => contact.Id != exceptId && string.Equals(contact.Pid, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public async Task<List<ContactGroupCount>> GetGroups()
        {
            await Manager.LoadAsync();
            return Manager.Groups.Select(group => new ContactGroupCount
            {
                Group = group,
                Count = group.ContactIds.Count(id => Manager.Contacts.Any(contact => contact.Id == id)),
            }).ToList();
        }

        public Task<ContactGroup> CreateGroup(string name) => Manager.SaveGroupAsync(new ContactGroup { Name = CheckName(name) });

        public async Task RenameGroup(int groupId, string name)
        {
            await LoadGroupAsync(groupId);
            await Manager.SaveGroupAsync(new ContactGroup { Id = groupId, Name = CheckName(name) });
        }

        public Task DeleteGroup(int groupId) => Manager.DeleteGroupAsync(groupId);

        public async Task AddContactsToGroup(List<int> contactIds, int groupId)
        {
            await LoadGroupAsync(groupId);
            await Manager.AddToGroupAsync(contactIds, groupId, move: false);
        }

        public async Task MoveContacts(List<int> contactIds, int groupId)
        {
            await LoadGroupAsync(groupId);
            await Manager.AddToGroupAsync(contactIds, groupId, move: true);
        }

        /// <summary>
        /// Adds the addresses (e-mail, name) as contacts of the group, leaving out those that the
        /// address book holds already; gives how many were added.
        /// </summary>
        public async Task<int> ImportMailAddresses(IEnumerable<(string Email, string Name)> addresses, int? groupId)
        {
            await LoadGroupAsync(groupId);
            var added = 0;
            foreach (var (email, name) in addresses.Where(address => !string.IsNullOrWhiteSpace(address.Email)))
            {
                if (await ExistsEmail(email, 0))
                    continue;
                await Manager.SaveContactAsync(new Contact { Pid = email.Trim(), Name = string.IsNullOrWhiteSpace(name) ? email.Trim() : name.Trim() }, groupId, shouldFocus: false);
                added++;
            }
            return added;
        }

        private ContactGroup FindGroup(int groupId) => Manager.Groups.FirstOrDefault(group => group.Id == groupId);

        private static void Validate(Contact contact)
        {
            if (string.IsNullOrWhiteSpace(contact.Pid))
                throw new ArgumentException("A contact needs an e-mail address.");
            contact.Pid = contact.Pid.Trim();
        }

        private static string CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A group needs a name.");
            return name.Trim();
        }
    }
}
