/*
 * Hosts a web page for importing mail addresses into an address book and answers the API calls
 * that page makes. BuildPageUrl builds the page address with the target address book id.
 * RunInternal routes each incoming call by its method name to one of three actions: listing the
 * account's active mail addresses, importing posted addresses, or closing the dialog. Calls run
 * through InvokeHelper at application-idle dispatcher priority, and both the import and close
 * paths finish by closing the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DevExpress.Data.Extensions;
using LanvaNo.Controls.Contacts;
using LanvaNo.Retrieval.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Windows.Calendars;
using Jaldevo.App.Web;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Contacts
{
    public partial class ContactImportFromAccountWindow
    {
		private AddressBookVM AddressBookVM => CalendarsVM.AddressBookVM;
        protected override string StateString => State?.ToString();

        private string BuildPageUrl()
        {
            var access = GetAccess();
            var method = nameof(ApiParams.AddressBookSelect);
            var dialog = DialogName(this);
            var args = new Dictionary<string, string>();
            // When the address book list is null or empty, the account's common address book id is
            // used; otherwise the id of the first book in the list is used.
            args[nameof(AddressBookSelectRequest.addressBookId)] = (CalendarsVM.AddressBookVM.AddressBookList == null || !CalendarsVM.AddressBookVM.AddressBookList.Any()) ? Db.Guid.ACCOUNT_COMMON_ADDRESSBOOK_GUID : CalendarsVM.AddressBookVM.AddressBookList.FirstOrDefault()?.AddressBookId;
            var url = BuildingServerUrlApi(access, method, dialog, args);

            // The base contact page address and the API query string are joined with "?".
            return string.Concat(WindowStateVM.WhPageContact, "?", url);
        }

        private void ContactImportFromAccountWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each resize updates the embedded web view for this window.
            Wh.UpdateWebviewTask(this);
        }
        
        public override async Task<ApiResult> InvokeAsync(ApiParams param) => await InvokeHelper.Run(false, async dispatcher => await RunInternal(param)
                        , DispatcherPriority.ApplicationIdle);

        private async Task<ApiResult> RunInternal(ApiParams param)
        {
            string method = Sw.GetValue(param.url, nameof(ApiParams.method));
            if (method == nameof(ApiParams.GetAccountActiveMailAddresses))
            {
                return await GetMailAddresses();
            }
            else if (method == nameof(ApiParams.AddressBookImportMemberMailAddresses))
            {
                return await ImportMailAddresses(param);
            }
            else if (method == nameof(ApiParams.SetDialogResult))
            {
                return CloseWindow();
            }
            else
            {
                // Any method name other than the three handled above throws NotSupportedException.
                throw new NotSupportedException();
            }
        }

        private async Task<ApiResult> GetMailAddresses()
        {
            var items = await Dalc.MailMember.SelectMemberMailAddressList();
            var json = Ewc.GetObjectToJson(items);

            return Wh.CreateResultValue(json);
        }

        private async Task<ApiResult> ImportMailAddresses(ApiParams param)
        {
            var request = Ewc.DecodeJson<MailAddressImportRequestObj>(param.nv);
            // Each posted entry becomes a MailAddress carrying only its display name and address.
            var mailAddresses = request.mailAddresses.Select(item => new MailAddress()
            {
                DisplayName = item.DisplayName,
                MailAddressAddress = item.MailAddress,
            }).ToList();

            var selectAddrBook = CalendarsVM.AddressBookVM.SelectAddressBook();
            // The addresses are saved only when IsGridLock returns false. The window still closes
            // and success is still returned, so a locked grid skips the import without reporting
            // it.
            if (!await InvokeHelper.IsGridLock(selectAddrBook, true))
            {
                await selectAddrBook.SaveAddressMember(mailAddresses, request.contactGroupId);
            }

            Close(true);
            return Wh.CreateResultSuccess();
        }

        private ApiResult CloseWindow()
        {
            Close(true);
            return Wh.CreateResultSuccess();
        }

        private void Close(bool dialogResult)
        {
            // A modeless window closes with the given dialog result. Otherwise WindowCloseAsync is
            // started without being awaited, and dialogResult is not passed on that path.
            if (IsModeless(this))
            {
                WindowClose(this, dialogResult);
            }
            else
            {
                WindowCloseAsync(this);
            }
        }
    }
}
