using Jaldevo.App.Web;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Web.Apps.Contacts;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// Answers the requests of the contact edit page and the group member page; the request's
    /// header "method" (POST, PUT, DELETE) says what to do, any other reads.
    /// </summary>
    internal class AddressBookHandler
    {
        private readonly AddressBookVM addressBook;

        public AddressBookHandler(AddressBookVM addressBook)
        {
            this.addressBook = addressBook;
        }

        /// <summary>POST adds the contact (into the group), PUT saves it, DELETE deletes the contacts; otherwise the contact of the id.</summary>
        public async Task<ApiResult> EditContactAsync(ApiParams param)
        {
            var method = param.Header.Get("method");
            if (method == HttpMethod.Post.Method || method == HttpMethod.Put.Method)
            {
                var request = RequestBinder.FromJson<ContactSaveRequestObj>(param.Body);
                return ApiResult.Success(method == HttpMethod.Post.Method
                    ? await addressBook.CreateContact(request.Contact, request.GroupId)
                    : await addressBook.UpdateContact(request.Contact));
            }
            if (method == HttpMethod.Delete.Method)
            {
                await addressBook.DeleteContacts(RequestBinder.FromJson<ContactIdsRequestObj>(param.Body).contactIds);
                return ApiResult.Success();
            }
            var edit = RequestBinder.FromJson<ContactEditRequestObj>(param.Body);
            return ApiResult.Success(await addressBook.GetContact(edit.contactId.GetValueOrDefault()));
        }

        /// <summary>POST adds the contacts to the group; otherwise the group's members that hold the filters' keywords, a page of them.</summary>
        public async Task<ApiResult> EditContactGroupAsync(ApiParams param)
        {
            if (param.Header.Get("method") == HttpMethod.Post.Method)
            {
                var request = RequestBinder.FromJson<ContactIdsRequestObj>(param.Body);
                await addressBook.AddContactsToGroup(request.contactIds, request.folderId ?? throw new ArgumentException("The request names no group."));
                return ApiResult.Success();
            }
            var search = RequestBinder.FromJson<ContactSearchRequestObj>(param.Body);
            var found = await addressBook.SearchContacts(ContactWebHandler.BuildSearchOption(search), search.GroupId, search.Skip, search.Fetch);
            return ApiResult.Success(new ContactsResultObj { Total = found.Total, Items = found.Items });
        }
    }
}
