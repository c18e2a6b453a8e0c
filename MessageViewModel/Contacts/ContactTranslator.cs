using LanvaNo.ViewModel.Contacts;
using System.Collections.Generic;
using System.Globalization;

namespace LanvaNo.Types.Contacts
{
    /// <summary>What the contact export takes from the program: the address book, and the writer for a layout.</summary>
    public interface IManagerProvider
    {
        AddressBookVM CreateContactRepositoryViewModel();

        ContactTranslator CreateExporter(ContactTranslationType translationType);
    }

    /// <summary>Writes contacts into a CSV file of one layout.</summary>
    public class ContactTranslator
    {
        private readonly ContactHeader header;

        public ContactTranslator(ContactHeader header)
        {
            this.header = header;
        }

        public IEnumerable<(bool, Contact)> Export(string path, List<Contact> contacts) => ContactHelper.WriteContacts(header, path, contacts);
    }

    /// <summary>The writer of the program's own layout, with the column titles of the user's culture.</summary>
    public static class ContactTranslatorBuilder
    {
        public static ContactTranslator Build(IManagerProvider factory)
            => new ContactTranslator(ContactHelper.GetContactHeaderByType(ContactTranslationType.Standard, CultureInfo.CurrentCulture));
    }

    /// <summary>The writer of the layout that Apple's Contacts reads.</summary>
    public static class DefaultContactTranslator
    {
        public static ContactTranslator Create()
            => new ContactTranslator(ContactHelper.GetContactHeaderByType(ContactTranslationType.FromApple, CultureInfo.InvariantCulture));
    }
}
