/*
 * Integration tests that drive the address book through its view model, the CSV importer and
 * exporter, the web page handlers and the sign-in flow against the shared ServerFixture. Each test
 * signs in under a freshly generated user name, so its address book starts empty. Each test also
 * writes files only into a temporary folder of its own, which Dispose removes. Several checks read
 * process-wide singletons (ContactManager.Instance, ViewModelLocator.Instance,
 * MailAddressListVM.Instance), so event handlers are detached again in finally blocks. A second
 * class lists and imports addresses taken from messages delivered to a local mail account.
 */
using LanvaNo.Controls.Contacts;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.API;
using LanvaNo.Web.Apps.Contacts;
using LanvaNo.Windows.Contacts;
using Jaldevo.App.Web;
using MimeKit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so folder and book belong to one test, while the
    /// ServerFixture is one object shared by the whole class.
    /// </summary>
    public class ContactsTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>The composition root's part that the export takes, as ViewModelFactory gives it.</summary>
        private sealed class Provider : IManagerProvider
        {
            public AddressBookVM CreateContactRepositoryViewModel() => new AddressBookVM();
            /// <summary>
            /// Each call builds a new translator for the requested type and hands this same
            /// provider to it.
            /// </summary>
            public ContactTranslator CreateExporter(ContactTranslationType translationType) => ContactTranslation.CreateTranslator(translationType, this);
        }

        private readonly ServerFixture server;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so the folder name is unique per
        /// test instance and usable in a path as it is.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvano-contacts-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Created before any sign-in; SignInAsNewUser refreshes it so that it reads the signed-in
        /// user's data.
        /// </summary>
        private readonly AddressBookVM book = new AddressBookVM();

        public ContactsTests(ServerFixture server)
        {
            this.server = server;
            // The folder has to exist before WriteFile or the exporter writes into it.
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The delete is recursive, so the input CSV and any export file go with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>Signs in as a user of its own, whose address book starts empty.</summary>
        private async Task SignInAsNewUser()
        {
            // A new GUID-based user name on every call means no contacts or groups from earlier
            // tests are visible.
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            // Without this refresh the book would still hold whatever it loaded for the previously
            // signed-in user.
            await book.RefreshAsync();
        }

        /// <summary>
        /// Overwrites a file of the same name and returns the full path, which the importer takes
        /// as its source.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// There are three data rows. Anna and Carl import, "No Address" fails because its E-mail
        /// column is empty, and nothing is a duplicate. The two imported contacts are then exported
        /// and read back field by field.
        /// </summary>
        [Fact]
        public async Task ImportCsv_ThenExport_WritesTheImportedContactsBack()
        {
            await SignInAsNewUser();
            var group = await book.CreateGroup("Owners");
            // The quoted fields exercise CSV escaping: "Berg, Shipping" keeps its comma inside the
            // quotes, and the doubled quotes in the last remark decode to says "hi".
            var csv = WriteFile("in.csv",
                "Name,E-mail,Company,Phone,Remark\r\n" +
                "Anna Berg,anna@owners.example,\"Berg, Shipping\",+47 1,\r\n" +
                "No Address,,Nowhere,,\r\n" +
                "Carl Dahl,carl@owners.example,Dahl AS,,\"says \"\"hi\"\"\"\r\n");

            // Passing the group id puts every imported contact into the new group.
            var importer = new ContactImporter(group.Id, ContactTranslationType.Standard, csv);
            await importer.Import();

            Assert.Null(importer.ErrorMessage);
            Assert.Equal((3, 2, 1, 0), (importer.TotalContactCount, importer.SuccessCount, importer.FailedCount, importer.DuplicatedCount));
            var members = await book.GetContacts(group.Id);
            // Pid holds the contact's e-mail address; sorting makes the check independent of
            // import order.
            Assert.Equal(new[] { "anna@owners.example", "carl@owners.example" }, members.Select(c => c.Pid).OrderBy(p => p));

            var target = Path.Combine(folder, "out.csv");
            // Exporting by group id writes only the group's two members to target.
            var exporter = new ContactExporter(new Provider(), group.Id, ContactTranslationType.Standard, target);
            await exporter.Export();

            Assert.Null(exporter.ErrorMessage);
            Assert.True(exporter.HasSuccess);
            Assert.Equal((2, 2, 0), (exporter.TotalContactCount, exporter.SuccessCount, exporter.FailedCount));
            // Only the input and the export exist afterwards, so the exporter leaves no temporary
            // or extra files beside its target.
            Assert.Equal(new[] { csv, target }.OrderBy(f => f), Directory.GetFiles(folder).OrderBy(f => f));
            // Reads the export back through the same Standard header the import used; Item1 is the
            // per-row success flag checked on the next line.
            var read = ContactHelper.GetContacts(ContactHelper.GetContactHeaderByType(ContactTranslationType.Standard, null), target).ToList();
            Assert.All(read, row => Assert.True(row.Item1));
            var anna = read.Single(row => row.Item2.Pid == "anna@owners.example").Item2;
            // The company comes back with its comma intact, and the phone number keeps its plus
            // sign.
            Assert.Equal(("Anna Berg", "Berg, Shipping", "+47 1"), (anna.Name, anna.Company, anna.Phone));
            // The escaped quotes also survive the write and the second read.
            Assert.Equal("says \"hi\"", read.Single(row => row.Item2.Pid == "carl@owners.example").Item2.Remark);
        }

        /// <summary>
        /// Anna is already in the book, so the file's ANNA row counts as a duplicate despite the
        /// different case. The second Carl row repeats an address from the file itself. The
        /// "Too,Many" row has seven fields against six headers and fails. The result is 4 rows: 1
        /// success, 1 failure and 2 duplicates.
        /// </summary>
        [Fact]
        public async Task ImportCsv_CountsAddressesTheBookOrTheFileHoldsAsDuplicates()
        {
            await SignInAsNewUser();
            await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);
            // The Apple layout splits the name into First Name and Last Name and uses bare LF line
            // endings.
            var csv = WriteFile("apple.csv",
                "First Name,Last Name,E-mail Address,Organization,Phone,Note\n" +
                "Anna,Berg,ANNA@owners.example,,,\n" +
                "Carl,Dahl,carl@owners.example,,,\n" +
                "Carl,Again,carl@owners.example,,,\n" +
                "Too,Many,x@owners.example,,,,extra\n");

            // A null group id imports into the book without putting the contacts into any group.
            var importer = new ContactImporter(null, ContactTranslationType.FromApple, csv);
            await importer.Import();

            Assert.Equal((4, 1, 1, 2), (importer.TotalContactCount, importer.SuccessCount, importer.FailedCount, importer.DuplicatedCount));
            // The first Carl row wins, and its first and last names are joined with a space into
            // "Carl Dahl".
            Assert.Equal("Carl Dahl", (await book.GetContacts(null)).Single(c => c.Pid == "carl@owners.example").Name);
        }

        /// <summary>
        /// Cancelling before a run starts leaves the book and the folder untouched, and an export
        /// from an empty book is refused with an error.
        /// </summary>
        [Fact]
        public async Task ImportAndExport_Cancelled_ChangeNothing()
        {
            await SignInAsNewUser();
            var csv = WriteFile("in.csv", "Name,E-mail,Company,Phone,Remark\nAnna,anna@owners.example,,,\n");
            var importer = new ContactImporter(null, ContactTranslationType.Standard, csv);
            // Cancel comes before Import, so the import has to see the cancelled state before it
            // adds any row.
            importer.Cancel();
            await importer.Import();
            Assert.NotNull(importer.ErrorMessage);
            // Nothing was added, although the file holds a valid row.
            Assert.Empty(await book.GetContacts(null));

            // An empty address book is refused as well.
            var target = Path.Combine(folder, "out.csv");
            // The fresh user's book has no contacts at this point, which is why this export
            // reports an error.
            var refused = new ContactExporter(new Provider(), null, ContactTranslationType.Standard, target);
            await refused.Export();
            Assert.NotNull(refused.ErrorMessage);

            // One contact now exists, so the next refusal can only come from the cancellation.
            await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);
            var exporter = new ContactExporter(new Provider(), null, ContactTranslationType.Standard, target);
            exporter.Cancel();
            await exporter.Export();
            Assert.False(exporter.HasSuccess);
            // The exact message text is part of the check.
            Assert.Equal("Export canceled!", exporter.ErrorMessage);
            // The target file was never created: the only file left in the folder is the input
            // CSV.
            Assert.DoesNotContain(Directory.GetFiles(folder), f => f != csv);
        }

        /// <summary>
        /// Covers adding, moving and deleting contacts across two groups while recording the change
        /// events ContactManager raises.
        /// </summary>
        [Fact]
        public async Task AddContactToGroup_MakesItAMemberAndTargetOfTheGroup()
        {
            await SignInAsNewUser();
            var changes = new List<ContactChangedEventArgs>();
            EventHandler<ContactChangedEventArgs> listen = (s, e) => changes.Add(e);
            // ContactManager.Instance is shared by every test, so this handler has to be removed
            // again in the finally block.
            ContactManager.Instance.ContactChanged += listen;
            try
            {
                // The padded name comes back as "Owners", so group names are trimmed on creation.
                var owners = await book.CreateGroup(" Owners ");
                var charterers = await book.CreateGroup("Charterers");
                var anna = await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, charterers.Id);
                var carl = await book.CreateContact(new Contact { Pid = "carl@owners.example", Name = "Carl" }, null);

                // Anna stays in Charterers as well, because adding does not take a contact out of
                // its other groups; that is why Charterers still counts 1.
                await book.AddContactsToGroup(new List<int> { anna.Id, carl.Id }, owners.Id);

                // An empty id list together with a group id yields the group and all of its
                // members, here in the order Anna, Carl.
                var targets = await book.GetContactTargets(new List<int>(), owners.Id);
                Assert.Equal("Owners", targets.Group.GroupName);
                Assert.Equal(new[] { anna.Id, carl.Id }, targets.Contacts.Select(c => c.Id));
                // Groups come with their member counts, Owners with 2 and Charterers with 1,
                // listed in this order.
                Assert.Equal(new[] { ("Owners", 2), ("Charterers", 1) }, (await book.GetGroups()).Select(g => (g.Group.Name, g.Count)));
                // The most recent change event raised during the grouping is of type
                // PersonalContactsFolder.
                Assert.IsType<PersonalContactsFolder>(changes.Last());

                // Moving takes the contact out of its other groups; deleting it empties the group.
                await book.MoveContacts(new List<int> { anna.Id }, charterers.Id);
                // After Anna is moved into Charterers, Owners keeps only Carl.
                Assert.Equal(new[] { carl.Id }, (await book.GetContacts(owners.Id)).Select(c => c.Id));
                await book.DeleteContacts(new List<int> { anna.Id });
                // Deleting Anna also removes her from Charterers, which leaves it empty.
                Assert.Empty(await book.GetContacts(charterers.Id));
                // With no group, the targets are the listed ids that still exist, so the deleted
                // id drops out and only Carl remains.
                Assert.Single((await book.GetContactTargets(new List<int> { anna.Id, carl.Id }, null)).Contacts);
            }
            finally
            {
                // Detaching in finally keeps later tests from appending to this list even when an
                // assertion above has failed.
                ContactManager.Instance.ContactChanged -= listen;
            }
        }

        [Fact]
        public async Task EditContact_RefusesAnAddressAnotherContactHas()
        {
            await SignInAsNewUser();
            var anna = await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);
            var carl = await book.CreateContact(new Contact { Pid = "carl@owners.example", Name = "Carl" }, null);

            // The new address differs from Anna's only in letter case and is still refused, so
            // addresses are compared ignoring case.
            await Assert.ThrowsAsync<InvalidOperationException>(() => book.CreateContact(new Contact { Pid = "Anna@Owners.example", Name = "Dup" }, null));
            carl.Pid = "anna@owners.example";
            // Changing Carl to Anna's address is refused in the same way on update.
            await Assert.ThrowsAsync<InvalidOperationException>(() => book.UpdateContact(carl));

            anna.Name = "Anna Berg";
            // Anna keeps her own address, so an update is not counted as clashing with itself.
            await book.UpdateContact(anna);
            Assert.Equal("Anna Berg", (await book.GetContact(anna.Id)).Name);
            // The new user has no group with id 999, and loading it throws instead of returning an
            // empty group.
            await Assert.ThrowsAsync<InvalidOperationException>(() => book.LoadGroupAsync(999));
        }

        [Fact]
        public async Task ImportMailAddresses_AddsTheNewAddressesIntoTheGroup()
        {
            await SignInAsNewUser();
            var group = await book.CreateGroup("From mail");
            await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);

            // Of the three inputs, ANNA matches an existing contact ignoring case and is skipped,
            // the blank address is skipped, and Carl is new. The return value counts only
            // additions, giving 1.
            var added = await book.ImportMailAddresses(new[] { ("ANNA@owners.example", "Anna B"), (" ", "Nobody"), ("carl@owners.example", "") }, group.Id);

            Assert.Equal(1, added);
            // Only Carl lands in the group; the existing Anna is not added to it.
            var carl = (await book.GetContacts(group.Id)).Single();
            // With an empty display name, the address is used as the name as well.
            Assert.Equal(("carl@owners.example", "carl@owners.example"), (carl.Pid, carl.Name));
            // The whole book holds Anna and Carl, so no blank or duplicate contact was created.
            Assert.Equal(2, (await book.GetContacts(null)).Count);
        }

        /// <summary>
        /// Builds a page request body from an anonymous object. A non-null method goes under
        /// header.method, while a null method leaves the header out, which the handlers below treat
        /// as a read.
        /// </summary>
        private static ApiParams Request(string method, object data)
        {
            var json = JObject.FromObject(data);
            if (method != null)
                json["header"] = new JObject { ["method"] = method };
            return new ApiParams("AddressBook", json);
        }

        [Fact]
        public async Task PagesOfTheEditAndMemberWindows_AddAContactAndListTheGroupsMembers()
        {
            await SignInAsNewUser();
            var group = await book.CreateGroup("Brokers");
            var carl = await book.CreateContact(new Contact { Pid = "carl@brokers.example", Name = "Carl Dahl" }, null);
            var handler = new AddressBookHandler(book);

            // The edit window's page adds a contact into the group, then reads it back.
            var added = (Contact)(await handler.EditContactAsync(Request("POST", new { contact = new { pid = "anna@brokers.example", name = "Anna Berg" }, groupId = group.Id }))).Data;
            Assert.Equal("Anna Berg", ((Contact)(await handler.EditContactAsync(Request(null, new { contactId = added.Id }))).Data).Name);

            // The member window's page adds Carl to the group and lists the members holding "dahl".
            await handler.EditContactGroupAsync(Request("POST", new { contactIds = new[] { carl.Id }, folderId = group.Id }));
            // The group holds Anna and Carl; skip 1 leaves one item on the page while Total still
            // reports 2.
            var all = (ContactsResultObj)(await handler.EditContactGroupAsync(Request(null, new { groupId = group.Id, skip = 1 }))).Data;
            Assert.Equal((2, 1), (all.Total, all.Items.Count));
            // The Name filter matches "Carl Dahl" for the keyword "dahl", so it ignores case and
            // matches part of a name.
            var found = (ContactsResultObj)(await handler.EditContactGroupAsync(Request(null, new { groupId = group.Id, filters = new[] { new { type = "Name", keyword = "dahl" } } }))).Data;
            Assert.Equal(carl.Id, found.Items.Single().Id);

            // A POST that names contacts but has no folderId is rejected with ArgumentException.
            var refused = Request("POST", new { contactIds = new[] { carl.Id } });
            await Assert.ThrowsAsync<ArgumentException>(() => handler.EditContactGroupAsync(refused));
        }

        [Fact]
        public async Task EditPage_KeepsARemarkThatLooksLikeADateAsWritten()
        {
            await SignInAsNewUser();
            var handler = new AddressBookHandler(book);

            // The remark is a timestamp-shaped string, and the check below requires it to be
            // stored exactly as sent, not turned into a date and formatted anew.
            var added = (Contact)(await handler.EditContactAsync(Request("POST", new { contact = new { pid = "anna@brokers.example", name = "Anna", remark = "2026-01-05T09:00:00" } }))).Data;

            Assert.Equal("2026-01-05T09:00:00", (await book.GetContact(added.Id)).Remark);
        }
        /// <summary>
        /// A request of the address book page as AddressBookControl hands it on (a method that the
        /// control has none for): the method travels under the key that the program's string table names.
        /// </summary>
        private static ApiParams PageRequest(int method, object data = null)
        {
            var json = data == null ? new JObject() : JObject.FromObject(data);
            // Both the key and the method name are read from the string table: the key always from
            // entry 11799, the method from the id passed in.
            json[StringResourceLoader.GetString(11799)] = StringResourceLoader.GetString(method);
            return new ApiParams("AddressBook", json);
        }

        [Fact]
        public async Task AddressBookPage_ListsSearchesAndGroupsContactsThroughItsHandler()
        {
            var signIn = new SignInVM(server) { UserId = "broker-" + Guid.NewGuid().ToString("N"), Password = "secret" };
            // ContactWebHandler is built without arguments, so the account and the book it works
            // on are set on the ViewModelLocator singleton first.
            ViewModelLocator.Instance.Account = signIn;
            ViewModelLocator.Instance.ContactVM = book;
            var handler = new ContactWebHandler();
            // Before signIn.SignIn has run, a request is refused with UnauthorizedAccessException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => handler.Run(PageRequest(11335)));
            await signIn.SignIn();

            // The methods by their ids: 11284 CreateGroup, 12111 CreateContact, 11397 RenameGroup,
            // 12978 MoveContacts, 11335 GetGroups, 12275 SearchContacts.
            var group = (GroupItemObj)(await handler.Run(PageRequest(11284, new { groupName = "Owners" }))).Data;
            var anna = (Contact)(await handler.Run(PageRequest(12111, new { contact = new { pid = "anna@owners.example", name = "Anna Berg", company = "Berg AS" }, groupId = group.Id }))).Data;
            var carl = (Contact)(await handler.Run(PageRequest(12111, new { contact = new { pid = "carl@charter.example", name = "Carl Dahl" } }))).Data;
            // Renaming keeps the group's id, so later calls still address it by group.Id.
            await handler.Run(PageRequest(11397, new { groupId = group.Id, groupName = "Ship owners" }));
            // Moving Carl into the group raises its count to 2, since Anna is already there from
            // her creation.
            await handler.Run(PageRequest(12978, new { contactIds = new[] { carl.Id }, folderId = group.Id }));
            var groups = (List<GroupItemObj>)(await handler.Run(PageRequest(11335))).Data;
            Assert.Equal(("Ship owners", 2), (groups.Single().GroupName, groups.Single().Count));

            // Ordered by Name descending, "Carl Dahl" comes before "Anna Berg"; fetch 1 returns
            // only him while Total counts both.
            var page = (ContactsResultObj)(await handler.Run(PageRequest(12275, new { orderBy = "Name", orderDir = "desc", fetch = 1 }))).Data;
            Assert.Equal((2, carl.Id), (page.Total, page.Items.Single().Id));
            // The Company filter keyword "berg" matches Anna's "Berg AS" within the group.
            var found = (ContactsResultObj)(await handler.Run(PageRequest(12275, new { groupId = group.Id, filters = new[] { new { type = "Company", keyword = "berg" } } }))).Data;
            Assert.Equal(anna.Id, found.Items.Single().Id);

            // The status action (under its own key) tells how the book was read; a method the handler doesn't know is refused.
            var status = (ContactStatusMessageObj)(await handler.Run(new ApiParams("AddressBook", new JObject { [StringResourceLoader.GetString(11914)] = StringResourceLoader.GetString(11878) }))).Data;
            // The status code is the numeric value of LoadingStatus.Loaded written as a string.
            Assert.Equal(((int)LoadingStatus.Loaded).ToString(), status.Code);
            // PageRequest(1) carries a method the handler has no case for, which gives
            // NotSupportedException.
            await Assert.ThrowsAsync<NotSupportedException>(() => handler.Run(PageRequest(1)));
        }

        [Fact]
        public async Task PickedContact_IsFoundAmongTheAddressEditorsItems()
        {
            await SignInAsNewUser();
            var anna = await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);

            // As the address editor adds contacts picked in the address book: the item whose address equals the contact's.
            var picked = (await book.GetContact(anna.Id)).ToMailAddress();
            // Exactly one non-group item of the shared MailAddressListVM must carry the stored
            // contact's address as its first MailAddress, compared with MailAddress's own Equals.
            Assert.Single(MailAddressListVM.Instance.AddressEditItems, item => !item.IsContactGroup && Equals(item.MailAddress.First(), picked));
        }

        [Fact]
        public async Task NextUsersSignIn_ShowsHisAddressBookNotTheLastUsers()
        {
            var first = new SignInVM(server) { UserId = "broker-" + Guid.NewGuid().ToString("N"), Password = "secret" };
            // This sign-in alone, without SignInAsNewUser, has to make the shared book act for
            // this user.
            await first.SignIn();
            await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna" }, null);
            // The new contact shows up in the shared address editor items.
            Assert.NotEmpty(MailAddressListVM.Instance.AddressEditItems);
            first.SignOut();

            var next = new SignInVM(server) { UserId = "broker-" + Guid.NewGuid().ToString("N"), Password = "secret" };
            await next.SignIn();
            // Signing in as another user clears those shared items, and the book lists none of the
            // first user's contacts.
            Assert.Empty(MailAddressListVM.Instance.AddressEditItems);
            Assert.Empty(await book.GetContacts(null));
        }
    }

    /// <summary>Addresses imported from a mail account's messages, as the import window asks for them, against Dovecot and aiosmtpd on this machine.</summary>
    public class ContactImportFromAccountTests : IClassFixture<ServerFixture>, IClassFixture<MailServersFixture>
    {
        private readonly ServerFixture server;
        private readonly MailServersFixture servers;

        public ContactImportFromAccountTests(ServerFixture server, MailServersFixture servers)
        {
            this.server = server;
            this.servers = servers;
            // xUnit runs the constructor once per test, so every test of this class starts on a
            // new profile.
            server.NewProfile();
        }

        /// <summary>
        /// Sends one small fixed message through MailService with the given sender and recipient,
        /// using the account's server settings.
        /// </summary>
        private async Task SendAsync(MailAccount account, string from, string to)
        {
            var message = new MimeMessage { Subject = "Open tonnage", Body = new TextPart("plain") { Text = "MV Alpha" } };
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(to));
            await MailService.Instance.SendAsync(account, message);
        }

        [Fact]
        public async Task AddressesOfTheAccountsMessagesAreListedAndTheChosenOnesImported()
        {
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            var book = new AddressBookVM();
            var group = await book.CreateGroup("From mail");
            var account = new MailAccount();
            // FillIn sets the account up for the fixture's local mail servers.
            servers.FillIn(account);
            // Anna writes to the account, the account writes to Carl in upper case, and Carl
            // writes back in lower case, so Carl's address is seen twice.
            await SendAsync(account, "Anna Berg <anna@owners.test>", MailServersFixture.User);
            await SendAsync(account, MailServersFixture.User, "Carl <CARL@charter.test>");
            await SendAsync(account, "carl@charter.test", MailServersFixture.User);
            var api = new MessageAPI(account, book);

            List<MailAddressItemObj> items = null;
            // Polls up to 50 times until exactly two addresses are listed. The 100 ms delay sits
            // in the loop's iterator, so it runs only after a try that did not yet list two
            // addresses.
            for (var i = 0; i < 50 && items?.Count != 2; i++, await Task.Delay(100))
                items = (List<MailAddressItemObj>)(await api.ContactImportFromCenter()).Data;

            // The account's own address is left out; an address stands once, with the name it was given.
            Assert.Equal(new[] { ("anna@owners.test", "Anna Berg"), ("CARL@charter.test", "Carl") }, items.Select(a => (a.mailAddress, a.name)));
            // The page sends back the ones the user picked.
            var picked = JObject.Parse("{\"mailAddressItemList\":[{\"mailAddress\":\"anna@owners.test\",\"name\":\"Anna Berg\"}]}").ToObject<MailAddressImportRequestObj>();
            // The picked items become MailAddress values with the page's address and name, and are
            // imported into the group.
            await api.ContactImportFromAccount(picked.mailAddressItemList.Select(a => new MailAddress { Email = a.mailAddress, DisplayName = a.name }).ToList(), group.Id);
            // Only the picked address was imported, with the name the page sent.
            Assert.Equal(("anna@owners.test", "Anna Berg"), (await book.GetContacts(group.Id)).Select(c => (c.Pid, c.Name)).Single());
        }
    }
}
