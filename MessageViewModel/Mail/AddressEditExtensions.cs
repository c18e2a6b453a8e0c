using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Contacts;

namespace LanvaNo.ViewModel
{
    /// <summary>A contact's e-mail (its Pid) as the address editor reads and writes it.</summary>
    public class ContactAddress
    {
        private readonly Contact contact;

        public ContactAddress(Contact contact) => this.contact = contact;

        public string Email { get => contact.Pid; set => contact.Pid = value; }
    }

    /// <summary>The names by which the address editor reaches contacts, groups and addresses.</summary>
    public static class AddressEditExtensions
    {
        extension(Contact contact)
        {
            public string FullName { get => contact.Name; set => contact.Name = value; }

            public ContactAddress PrimaryAddress => new ContactAddress(contact);

            public MailAddress ToMailAddress() => new MailAddress { DisplayName = contact.Name, Email = contact.Pid };

            public Contact Clone() => new Contact { Id = contact.Id, Pid = contact.Pid, Name = contact.Name, Company = contact.Company, Phone = contact.Phone, Remark = contact.Remark };
        }

        extension(ContactGroup group)
        {
            public int RecordUid => group.Id;
        }

        extension(AddressBookVM addressBook)
        {
            /// <summary>Starts loading the address book, if it is not loaded yet.</summary>
            public void EnsureLoaded() => _ = addressBook.LoadGroupAsync(null);
        }

        extension(MailAddress address)
        {
            public void SetEmail(string email) => address.Email = email;

            public void UpdateDisplayName(string name) => address.DisplayName = name;
        }
    }
}
