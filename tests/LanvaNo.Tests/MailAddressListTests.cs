/*
 * Signs a fresh user into the shared server fixture, builds an address book holding a group with
 * two contacts, and checks how the address list turns typed addresses into edit items. A known
 * address maps to its contact even when its letter case differs. An unknown address becomes a
 * plain email item that is reused when asked for again. The group appears among the items,
 * carrying its members' addresses.
 */
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Contacts;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The address editor's list, as MailAddressListEdit asks it for the items of typed addresses.</summary>
    public class MailAddressListTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public MailAddressListTests(ServerFixture server) => this.server = server;

        [Fact]
        public async Task TypedAddressResolvesToItsContactAndAGroupCarriesItsMembers()
        {
            var book = new AddressBookVM();
            // A new user name on every run keeps contacts from earlier runs out of the book.
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            await book.RefreshAsync();
            var group = await book.CreateGroup("Owners");
            await book.CreateContact(new Contact { Pid = "anna@owners.example", Name = "Anna Berg" }, group.Id);
            await book.CreateContact(new Contact { Pid = "carl@owners.example", Name = "Carl Dahl" }, group.Id);
            var list = new MailAddressListVM(null);

            var anna = list.GetOrCreateMailAddressListEditItem(new MailAddress { Email = "ANNA@owners.example" });
            var typed = list.GetOrCreateMailAddressListEditItem(new MailAddress { Email = "desk@ship.test" });

            Assert.Equal("Anna Berg", anna.Contact.Name);
            Assert.True(typed.IsEmail);
            // Assert.Same checks that a second request for the same address returns the existing
            // item rather than a new one.
            Assert.Same(typed, list.GetOrCreateMailAddressListEditItem(new MailAddress { Email = "desk@ship.test" }));
            var owners = list.AddressEditItems.Single(i => i.IsContactGroup);
            Assert.Equal(new[] { "anna@owners.example", "carl@owners.example" }, owners.MailAddress.Select(a => a.Email).OrderBy(e => e));
        }
    }
}
