using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.Apps.Contacts;
using System.Linq;
using System.Windows;

namespace LanvaNo.Controls.Contacts
{
    /// <summary>The address book control's page and its lifetime: the contact manager's events are heard while it is loaded.</summary>
    public partial class AddressBookControl
    {
        public AddressBookControl()
        {
            Loaded += (s, e) => RegisterContactManagerEvents();
            Unloaded += (s, e) => UnregisterContactManagerEvents();
        }

        /// <summary>Answers the page's requests that the control has no method for.</summary>
        private readonly ContactWebHandler contactWebHandler = new ContactWebHandler();

        protected override string PageUrl => BuildPageUrl();

        private static string ResourceVersion => typeof(AddressBookControl).Assembly.GetName().Version.ToString();

        /// <summary>The mail accounts that addresses can be imported from, the default account first.</summary>
        private ApiResult GetMailAccounts(ApiParams param)
        {
            return ApiResult.Success(MessageClientVM.GetDefaultMailAccount(Window.GetWindow(this))
                .Where(account => account.AccountEmailAddress != null)
                .Select(account => new AccountItemObj { AccountId = account.AccountEmailAddress.Address, Name = account.AccountEmailAddress.DisplayName })
                .ToList());
        }
    }
}
