/*
 * Adds the address book view model and contact translators to the composition root. It uses the
 * same lazy-once pattern as the rest of the class.
 */
using LanvaNo.Controls.Contacts;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using System;

namespace MessageLauncher
{
    /// <summary>The address book's part of the composition root.</summary>
    public partial class ViewModelFactory : IManagerProvider
    {
        /// <summary>
        /// The parameterless Lazy uses AddressBookVM's public parameterless constructor on first
        /// read.
        /// </summary>
        private readonly Lazy<AddressBookVM> addressBookVM = new Lazy<AddressBookVM>();

        public AddressBookVM AddressBookVM => Resolve(addressBookVM);

        /// <summary>
        /// Returns the shared instance, not a new one, on every call.
        /// </summary>
        public AddressBookVM CreateContactRepositoryViewModel() => AddressBookVM;

        /// <summary>
        /// Passes this factory as the IManagerProvider that the translator is built with.
        /// </summary>
        public ContactTranslator CreateExporter(ContactTranslationType translationType) => ContactTranslation.CreateTranslator(translationType, this);
    }
}
