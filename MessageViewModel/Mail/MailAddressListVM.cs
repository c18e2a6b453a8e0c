using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the address editors offer: the address book's contacts and groups, and the typed
    /// addresses used so far. UpdatedTime changes whenever the list is rebuilt.
    /// </summary>
    public class MailAddressListVM : ViewModelBase
    {
        private static MailAddressListVM instance;
        private readonly Dictionary<string, AddressEditItem> typed = new Dictionary<string, AddressEditItem>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<AddressEditItem, int> usage = new Dictionary<AddressEditItem, int>();

        public MailAddressListVM(IViewModelFactory factory)
        {
            instance = this;
            ContactManager.Instance.ContactChanged += (s, e) => Rebuild();
            ContactManager.Instance.ContactLoadingStatusChanged += (s, e) => Rebuild();
            Rebuild();
            _ = ContactManager.Instance.LoadAsync();
        }

        public static MailAddressListVM Instance => instance ?? new MailAddressListVM(null);

        /// <summary>Contacts and groups, the least used first.</summary>
        public IReadOnlyList<AddressEditItem> AddressEditItems { get; private set; } = new List<AddressEditItem>();

        public DateTime UpdatedTime { get; private set; }

        private void Rebuild()
        {
            var contacts = ContactManager.Instance.Contacts.ToList();
            var items = contacts.Where(c => !string.IsNullOrEmpty(c.Pid))
                .Select(c => new AddressEditItem(new MailAddress { DisplayName = c.Name, Email = c.Pid }, c))
                .Concat(ContactManager.Instance.Groups.Select(g => new AddressEditItem(g, contacts
                    .Where(c => g.ContactIds.Contains(c.Id) && !string.IsNullOrEmpty(c.Pid))
                    .Select(c => new MailAddress { DisplayName = c.Name, Email = c.Pid }))))
                .ToList();
            foreach (var item in items)
                item.UsageCount = usage.TryGetValue(item, out var count) ? count : 0;
            AddressEditItems = items.OrderBy(i => i.UsageCount).ToList();
            UpdatedTime = DateTime.Now;
            RaisePropertyChanged(nameof(AddressEditItems));
        }

        /// <summary>The contact's item for the address, else one item per typed address.</summary>
        public AddressEditItem GetOrCreateMailAddressListEditItem(MailAddress address)
        {
            var known = AddressEditItems.FirstOrDefault(i => !i.IsContactGroup
                && string.Equals(i.MailAddress.First().Email, address.Email, StringComparison.OrdinalIgnoreCase));
            if (known != null)
                return known;
            if (!typed.TryGetValue(address.Email ?? "", out var item))
                typed[address.Email ?? ""] = item = new AddressEditItem(address);
            return item;
        }

        /// <summary>Counts the use of each item, so that the most used come first in the editors' list.</summary>
        public Task IncreaseUsageCount(List<AddressEditItem> items)
        {
            foreach (var item in items.Where(i => i != null))
                usage[item] = (usage.TryGetValue(item, out var count) ? count : 0) + 1;
            Rebuild();
            return Task.CompletedTask;
        }
    }
}
