using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Contacts
{
    /// <summary>
    /// The signed-in user's address book, kept by the server's contact centre: it loads the
    /// contacts and groups, sends each change to the centre and tells the screens what changed.
    /// </summary>
    public class ContactManager
    {
        private sealed class AddressBookData
        {
            public List<Contact> Contacts { get; set; } = new List<Contact>();
            public List<ContactGroup> Groups { get; set; } = new List<ContactGroup>();
        }

        private AddressBookData data = new AddressBookData();

        /// <summary>The user whose address book data holds.</summary>
        private string loadedFor;

        public static ContactManager Instance { get; } = new ContactManager();

        public event EventHandler<LoadingStatus> ContactLoadingStatusChanged;

        public event EventHandler<ContactChangedEventArgs> ContactChanged;

        public LoadingStatus Status { get; private set; }

        public IReadOnlyList<Contact> Contacts => data.Contacts;

        public IReadOnlyList<ContactGroup> Groups => data.Groups;

        private static WebClient Client => WebClient.GetInstance();

        /// <summary>
        /// Loads the signed-in user's address book from the contact centre; once loaded, only a
        /// reload or another user's sign-in asks again, and another user's book is dropped at once.
        /// </summary>
        public async Task LoadAsync(bool reload = false)
        {
            var user = MessageCore.User.Current?.UserLoginID;
            if (Status == LoadingStatus.Loaded && !reload && user == loadedFor)
                return;
            if (user != loadedFor)
            {
                data = new AddressBookData();
                loadedFor = user;
            }
            SetStatus(LoadingStatus.Loading);
            try
            {
                data = await Client.GetAsync<AddressBookData>("api/contacts");
            }
            catch
            {
                SetStatus(LoadingStatus.Failed);
                throw;
            }
            SetStatus(LoadingStatus.Loaded);
        }

        /// <summary>
        /// Reads the book of the user who signed in, so that the address editors offer his contacts;
        /// a failure leaves it to be read when the address book is opened.
        /// </summary>
        public async Task LoadAfterSignInAsync()
        {
            try
            {
                await LoadAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("The address book could not be read: " + ex.Message);
            }
        }

        /// <summary>Adds the contact (Id 0) or updates it, and puts a new one into the group.</summary>
        public async Task<Contact> SaveContactAsync(Contact contact, int? groupId, bool shouldFocus = true)
        {
            var isNew = contact.Id == 0;
            var saved = await Client.PostAsync<Contact>("api/contacts/save", new { contact });
            if (isNew && groupId.HasValue)
                await Client.PostAsync<ContactGroup>("api/contacts/groups/members", new { groupId, contactIds = new[] { saved.Id } });
            await Reload(new ContactsChangedEventArgs(new List<Contact> { saved }, shouldFocus && isNew));
            return saved;
        }

        public async Task DeleteContactsAsync(List<int> contactIds)
        {
            await Client.PostAsync<object>("api/contacts/delete", new { ids = contactIds });
            await Reload(new AllPersonalContactsPersonalOnlyFolder());
        }

        /// <summary>Adds a group (Id 0) or renames it.</summary>
        public async Task<ContactGroup> SaveGroupAsync(ContactGroup group)
        {
            var saved = await Client.PostAsync<ContactGroup>("api/contacts/groups/save", new { group = new { group.Id, group.Name } });
            await Reload(new AllPersonalContactsFolder());
            return saved;
        }

        public async Task DeleteGroupAsync(int groupId)
        {
            await Client.PostAsync<object>("api/contacts/groups/delete", new { id = groupId });
            await Reload(new AllPersonalContactsFolder());
        }

        /// <summary>Puts the contacts into the group; moving takes them out of every other group.</summary>
        public async Task AddToGroupAsync(List<int> contactIds, int groupId, bool move)
        {
            await Client.PostAsync<ContactGroup>("api/contacts/groups/members", new { groupId, contactIds, move });
            await Reload(new PersonalContactsFolder(groupId));
        }

        private async Task Reload(ContactChangedEventArgs change)
        {
            await LoadAsync(reload: true);
            ContactChanged?.Invoke(this, change);
        }

        private void SetStatus(LoadingStatus status)
        {
            Status = status;
            ContactLoadingStatusChanged?.Invoke(this, status);
        }
    }
}
