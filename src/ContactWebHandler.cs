/*
 * Exposes the address book to web calls: Run moves each call onto the WPF dispatcher, rejects
 * callers who are not signed in, and then picks a handler by string keys fetched from
 * StringResourceLoader. Two actions are answered at once, with the loading status or by starting a
 * refresh. All other calls go through DispatchRequest, which matches a method name, binds the
 * request data to a typed object and awaits the matching AddressBookVM operation. Each handler
 * wraps its reply with ApiResultWrapper, or returns ApiResultFactory.Empty when it has nothing to
 * send. The view model is looked up again on every access through ViewModelLocator, so the class
 * keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Web.Apps.Contacts;
using ApiParamsMapper = LanvaNo.Windows.Card.ApiParamsMapper;
using ApiParamsReader = LanvaNo.Windows.Card.ApiParamsReader;
using ApiResultFactory = LanvaNo.Windows.Card.ApiResultFactory;
using ApiResultWrapper = LanvaNo.Windows.Card.ApiResultWrapper;
using ParamReader = LanvaNo.Windows.Card.ParamReader;

public partial class ContactWebHandler
{
    /// <summary>
    /// Not cached: every read returns whatever ContactVM the locator holds at that moment.
    /// </summary>
    private AddressBookVM AddressBookVM
    {
        get { return ViewModelLocator.Instance.ContactVM; }
    }

    public Task<ApiResult> Run(ApiParams parameters)
    {
        // The whole body, including the access check, is handed to DispatcherInvoker at Render
        // priority. The Task that DispatchRequest returns is passed back to the caller without
        // being awaited here.
        return DispatcherInvoker.ExecuteWithPriority<Task<ApiResult>>(new Func<Task<ApiResult>>(() =>
        {
            string action = ParamReader.GetValue(ApiParamsReader.GetParams(parameters), StringResourceLoader.GetString(11914));
            // The check runs before any branch, so the status and refresh actions also need a
            // signed-in account.
            CheckAccess(action);
            if (action == StringResourceLoader.GetString(11878))
            {
                return Task.FromResult(GetStatus());
            }
            if (action == StringResourceLoader.GetString(11808))
            {
                return Task.FromResult(RefreshAddressBook());
            }
            return DispatchRequest(parameters);
        }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Sign-in is tested first, so an unsigned caller throws even for the two actions that skip the
    /// group load.
    /// </summary>
    internal void CheckAccess(string action)
    {
        // A null Account makes the comparison false, so a missing account is refused in the same
        // way as a signed-out one.
        bool allowed = ViewModelLocator.Instance.Account?.IsSignedIn == true;
        if (!allowed)
        {
            throw new UnauthorizedAccessException("Sign in to use the address book.");
        }
        if (action == StringResourceLoader.GetString(13678) || action == StringResourceLoader.GetString(15357))
        {
            return;
        }
        // The group load is started but not awaited, so the request goes on at once without
        // waiting for it to finish.
        _ = AddressBookVM.LoadGroupAsync(null);
    }

    internal ContactStatusMessageObj BuildStatus()
    {
        LoadingStatus status = AddressBookVM.LoadingStatus;
        var message = new ContactStatusMessageObj();
        // Code carries the numeric enum value as text, so a status whose underlying value is 2 is
        // sent as "2".
        message.Code = ((int)status).ToString();
        message.Message = status.GetDescription();
        return message;
    }

    private ApiResult GetStatus()
    {
        return ApiResultWrapper.Wrap(BuildStatus());
    }

    private ApiResult RefreshAddressBook()
    {
        // The refresh is not awaited, so the empty result comes back before the reload is done.
        _ = AddressBookVM.RefreshAsync();
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> DispatchRequest(ApiParams parameters)
    {
        // The method key is compared in the order below and the first match wins. A name that
        // matches none of them ends in NotSupportedException.
        string method = ParamReader.GetValue(ApiParamsReader.GetParams(parameters), StringResourceLoader.GetString(11799));
        if (method == StringResourceLoader.GetString(12275))
        {
            return await SearchContacts(parameters);
        }
        if (method == StringResourceLoader.GetString(12151))
        {
            return await GetContact(parameters);
        }
        if (method == StringResourceLoader.GetString(12111))
        {
            return await CreateContact(parameters);
        }
        if (method == StringResourceLoader.GetString(12076))
        {
            return await UpdateContact(parameters);
        }
        if (method == StringResourceLoader.GetString(11446))
        {
            return await DeleteContacts(parameters);
        }
        if (method == StringResourceLoader.GetString(12172))
        {
            return await CheckEmailExists(parameters);
        }
        if (method == StringResourceLoader.GetString(11380))
        {
            // This is the only branch without an await, because the settings are built
            // synchronously.
            return GetSettings(parameters);
        }
        if (method == StringResourceLoader.GetString(11335))
        {
            return await GetGroups(parameters);
        }
        if (method == StringResourceLoader.GetString(11284))
        {
            return await CreateGroup(parameters);
        }
        if (method == StringResourceLoader.GetString(11397))
        {
            return await RenameGroup(parameters);
        }
        if (method == StringResourceLoader.GetString(11773))
        {
            return await DeleteGroup(parameters);
        }
        if (method == StringResourceLoader.GetString(13020))
        {
            return await AddContactsToGroup(parameters);
        }
        if (method == StringResourceLoader.GetString(12978))
        {
            return await MoveContacts(parameters);
        }
        throw new NotSupportedException("The address book has no such method.");
    }

    private Task<ApiResult> SearchContacts(ApiParams parameters)
    {
        // The search runs through Task.Run on the thread pool rather than on the dispatcher thread
        // that called it.
        return Task.Run(async () =>
        {
            var request = RequestBinder.Bind<ContactSearchRequestObj>(ApiParamsMapper.GetData(parameters));
            ContactSearchOption option = BuildSearchOption(request);
            // GroupId, Skip and Fetch are passed through unchecked, so paging follows the caller's
            // values as given.
            ContactSearchResult found = await AddressBookVM.SearchContacts(option, request.GroupId, request.Skip, request.Fetch);
            var result = new ContactsResultObj();
            result.Total = found.Total;
            result.Items = found.Items;
            return ApiResultWrapper.Wrap(result);
        });
    }

    private async Task<ApiResult> GetContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactEditRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        int? contactId = request.contactId;
        // The nullable id's value is handed to the lookup; a request without an id throws
        // InvalidOperationException here.
        Contact contact = await addressBook.GetContact(contactId.Value);
        return ApiResultWrapper.Wrap(contact);
    }

    private ApiResult GetSettings(ApiParams parameters)
    {
        // These are the enum member names as strings, the same names that BuildSearchOption later
        // parses from filter types.
        return ApiResultWrapper.Wrap(new { TranslationTypes = Enum.GetNames<ContactTranslationType>(), FilterTypes = Enum.GetNames<ContactFilterType>() });
    }

    private async Task<ApiResult> CreateContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactSaveRequestObj>(ApiParamsMapper.GetData(parameters));
        Contact contact = await AddressBookVM.CreateContact(request.Contact, request.GroupId);
        return ApiResultWrapper.Wrap(contact);
    }

    private async Task<ApiResult> UpdateContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactSaveRequestObj>(ApiParamsMapper.GetData(parameters));
        Contact contact = await AddressBookVM.UpdateContact(request.Contact);
        return ApiResultWrapper.Wrap(contact);
    }

    private async Task<ApiResult> DeleteContacts(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        await AddressBookVM.DeleteContacts(request.contactIds);
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> CheckEmailExists(ApiParams parameters)
    {
        var request = RequestBinder.Bind<EmailRequestObj>(ApiParamsMapper.GetData(parameters));
        // The second argument is a fixed 0 for every caller of this route.
        bool exists = await AddressBookVM.ExistsEmail(request.Email, 0);
        var result = new ExistsResultObj();
        result.Exists = exists;
        return ApiResultWrapper.Wrap(result);
    }

    private async Task<ApiResult> AddContactsToGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        List<int> contactIds = request.contactIds;
        // folderId is unwrapped only after the call that follows, so a request without it throws
        // InvalidOperationException before any contacts are changed.
        int? groupId = request.folderId;
        await addressBook.AddContactsToGroup(contactIds, groupId.Value);
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> MoveContacts(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        List<int> contactIds = request.contactIds;
        // This has the same unwrap rule as AddContactsToGroup: a missing folderId throws before
        // MoveContacts is called.
        int? groupId = request.folderId;
        await addressBook.MoveContacts(contactIds, groupId.Value);
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> GetGroups(ApiParams parameters)
    {
        List<ContactGroupCount> groups = await AddressBookVM.GetGroups();
        // Each ContactGroupCount is flattened into id, name and count. ToList builds the list
        // before wrapping, and no groups gives an empty list.
        return ApiResultWrapper.Wrap(groups.Select(item =>
        {
            var groupItem = new GroupItemObj();
            groupItem.Id = item.Group.Id;
            groupItem.GroupName = item.Group.Name;
            groupItem.Count = item.Count;
            return groupItem;
        }).ToList());
    }

    private async Task<ApiResult> CreateGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        ContactGroup group = await AddressBookVM.CreateGroup(request.GroupName);
        var groupItem = new GroupItemObj();
        groupItem.Id = group.Id;
        groupItem.GroupName = group.Name;
        // The count is set to zero because a group that was just created holds no contacts yet.
        groupItem.Count = 0;
        return ApiResultWrapper.Wrap(groupItem);
    }

    private async Task<ApiResult> RenameGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        // A missing GroupId makes .Value throw before the rename is attempted. DeleteGroup follows
        // the same rule.
        int? groupId = request.GroupId;
        await addressBook.RenameGroup(groupId.Value, request.GroupName);
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> DeleteGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        int? groupId = request.GroupId;
        await addressBook.DeleteGroup(groupId.Value);
        return ApiResultFactory.Empty();
    }

    internal static ContactSearchOption BuildSearchOption(ContactSearchRequestObj request)
    {
        var option = new ContactSearchOption();
        option.OrderBy = request.OrderBy;
        option.OrderDir = request.OrderDir;
        // Null Filters are treated as an empty list, so the option keeps only the ordering.
        // Filters are added in request order.
        foreach (FilterItemObj item in request.Filters ?? new List<FilterItemObj>())
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name and
            // ArgumentNullException for a null Type. It also accepts numeric text, so "5" becomes
            // (ContactFilterType)5 even if no member has that value.
            var filterType = (ContactFilterType)Enum.Parse(typeof(ContactFilterType), item.Type);
            var filters = option.Filters;
            var filter = new ContactFilter();
            filter.Type = filterType;
            filter.Keyword = item.Keyword;
            filters.Add(filter);
        }
        return option;
    }
}
