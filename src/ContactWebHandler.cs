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
    private AddressBookVM AddressBookVM
    {
        get { return ewa.acxm(ViewModelLocator.Instance); }
    }

    public Task<ApiResult> Run(ApiParams parameters)
    {
        // Marshals the whole request onto the UI dispatcher at Render priority, so the
        // address-book view model is only touched from the dispatcher thread; the returned task is
        // the inner task, not yet finished work.
        return DispatcherInvoker.ExecuteWithPriority<Task<ApiResult>>(new Func<Task<ApiResult>>(() =>
        {
            // The action name is read before the access check because CheckAccess needs it to
            // decide whether the address book must be prepared.
            string action = ParamReader.GetValue(ApiParamsReader.GetParams(parameters), StringResourceLoader.GetString(11914));
            // Runs before any branch, so every action, including the status actions answered
            // below, is refused when the check fails.
            CheckAccess(action);
            if (action == StringResourceLoader.GetString(11878))
            {
                return Task.FromResult(SelfInstanceHolder203.ahom(this));
            }
            if (action == StringResourceLoader.GetString(11808))
            {
                return Task.FromResult(SelfInstanceHolder204.ahoo(this));
            }
            // Any other action falls through to method dispatch; an unknown method ends in the
            // exception thrown at the end of DispatchRequest.
            return DispatchRequest(parameters);
        }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Throws when access is not allowed. For two specific actions it returns right after that
    /// check and skips the address-book call below; every other action gets that call first.
    /// </summary>
    internal void CheckAccess(string action)
    {
        bool allowed = AccessChecker2.xjo(ConfigValueReader.vtu(ViewModelLocator.Instance));
        if (!allowed)
        {
            throw ExceptionFactory6.adlu();
        }
        // These two actions stop here, after the permission test, so they never run the
        // address-book step that follows.
        if (action == StringResourceLoader.GetString(13678) || action == StringResourceLoader.GetString(15357))
        {
            return;
        }
        SelfInstanceHolder165.ahlo(AddressBookVM);
    }

    /// <summary>
    /// Builds the status payload from the address book's current LoadingStatus; the first field is
    /// stored as the string form of the value derived from that status.
    /// </summary>
    internal ContactStatusMessageObj BuildStatus()
    {
        LoadingStatus status = SelfInstanceHolder160.ahle(AddressBookVM);
        var message = new ContactStatusMessageObj();
        SelfInstanceHolder162.ahli(message, fba.adhm(status).ToString());
        SelfInstanceHolder163.ahlk(message, fbc.adhq(status));
        return message;
    }

    private ApiResult GetStatus()
    {
        return ApiResultWrapper.Wrap(BuildStatus());
    }

    private ApiResult RefreshAddressBook()
    {
        SelfInstanceHolder164.ahlm(AddressBookVM);
        return ApiResultFactory.Empty();
    }

    /// <summary>
    /// Selects the handler by comparing the method parameter against resource strings in a fixed
    /// order; the first match wins, so two equal resource strings would make the later branch
    /// unreachable.
    /// </summary>
    private async Task<ApiResult> DispatchRequest(ApiParams parameters)
    {
        string method = ParamReader.GetValue(ApiParamsReader.GetParams(parameters), StringResourceLoader.GetString(11799));
        if (method == StringResourceLoader.GetString(12275))
        {
            return await SelfInstanceHolder233.ahqu(this, parameters);
        }
        if (method == StringResourceLoader.GetString(12151))
        {
            return await SelfInstanceHolder234.ahqw(this, parameters);
        }
        if (method == StringResourceLoader.GetString(12111))
        {
            return await SelfInstanceHolder235.ahqy(this, parameters);
        }
        if (method == StringResourceLoader.GetString(12076))
        {
            return await SelfInstanceHolder236.ahra(this, parameters);
        }
        if (method == StringResourceLoader.GetString(11446))
        {
            return await SelfInstanceHolder237.ahrc(this, parameters);
        }
        if (method == StringResourceLoader.GetString(12172))
        {
            return await SelfInstanceHolder238.ahre(this, parameters);
        }
        if (method == StringResourceLoader.GetString(11380))
        {
            // The only synchronous branch; it does not await and does not use the request
            // parameters.
            return GetSettings(parameters);
        }
        if (method == StringResourceLoader.GetString(11335))
        {
            return await SelfInstanceHolder240.ahri(this, parameters);
        }
        if (method == StringResourceLoader.GetString(11284))
        {
            return await SelfInstanceHolder241.ahrk(this, parameters);
        }
        if (method == StringResourceLoader.GetString(11397))
        {
            return await SelfInstanceHolder242.ahrm(this, parameters);
        }
        if (method == StringResourceLoader.GetString(11773))
        {
            return await SelfInstanceHolder243.ahro(this, parameters);
        }
        if (method == StringResourceLoader.GetString(13020))
        {
            return await SelfInstanceHolder244.ahrq(this, parameters);
        }
        if (method == StringResourceLoader.GetString(12978))
        {
            return await SelfInstanceHolder245.ahrs(this, parameters);
        }
        // Reached for a missing or unrecognised method name.
        throw ExceptionFactory4.aans();
    }

    /// <summary>
    /// Runs on the thread pool instead of the dispatcher, so binding, option building and the
    /// search start away from the UI thread; the address book is still read through AddressBookVM
    /// from there.
    /// </summary>
    private Task<ApiResult> SearchContacts(ApiParams parameters)
    {
        return Task.Run(async () =>
        {
            var request = RequestBinder.Bind<ContactSearchRequestObj>(ApiParamsMapper.GetData(parameters));
            ContactSearchOption option = BuildSearchOption(request);
            ContactSearchResult found = await SelfInstanceHolder193.ahns(AddressBookVM, option, SelfInstanceHolder190.ahnm(request), SelfInstanceHolder191.ahno(request), SelfInstanceHolder192.ahnq(request));
            var result = new ContactsResultObj();
            SelfInstanceHolder199.ahoe(result, SelfInstanceHolder198.ahoc(found));
            SelfInstanceHolder201.ahoi(result, SelfInstanceHolder200.ahog(found));
            return ApiResultWrapper.Wrap(result);
        });
    }

    private async Task<ApiResult> GetContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactEditRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        int? contactId = SelfInstanceHolder227.ahqi(request);
        // The nullable id is passed by reference to the helper, which produces the value handed to
        // the lookup.
        Contact contact = await SelfInstanceHolder228.ahqk(addressBook, NullableValueHelper.yay(ref contactId));
        return ApiResultWrapper.Wrap(contact);
    }

    private ApiResult GetSettings(ApiParams parameters)
    {
        return ApiResultWrapper.Wrap(cdq.xmw());
    }

    private async Task<ApiResult> CreateContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactSaveRequestObj>(ApiParamsMapper.GetData(parameters));
        Contact contact = await SelfInstanceHolder211.ahpc(AddressBookVM, SelfInstanceHolder209.ahoy(request), SelfInstanceHolder210.ahpa(request));
        return ApiResultWrapper.Wrap(contact);
    }

    private async Task<ApiResult> UpdateContact(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactSaveRequestObj>(ApiParamsMapper.GetData(parameters));
        Contact contact = await SelfInstanceHolder246.ahru(AddressBookVM, SelfInstanceHolder209.ahoy(request));
        return ApiResultWrapper.Wrap(contact);
    }

    /// <summary>
    /// Deletes every id in the request in a single call and returns an empty success result.
    /// </summary>
    private async Task<ApiResult> DeleteContacts(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        await SelfInstanceHolder220.ahpu(AddressBookVM, SelfInstanceHolder206.ahos(request));
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> CheckEmailExists(ApiParams parameters)
    {
        var request = RequestBinder.Bind<EmailRequestObj>(ApiParamsMapper.GetData(parameters));
        bool exists = await SelfInstanceHolder224.ahqc(AddressBookVM, SelfInstanceHolder223.ahqa(request));
        var result = new ExistsResultObj();
        SelfInstanceHolder226.ahqg(result, exists);
        return ApiResultWrapper.Wrap(result);
    }

    private async Task<ApiResult> AddContactsToGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        List<int> contactIds = SelfInstanceHolder206.ahos(request);
        int? groupId = SelfInstanceHolder207.ahou(request);
        // Differs from MoveContacts only in the address-book call; both take the same id list and
        // group id from the same request type.
        await SelfInstanceHolder208.ahow(addressBook, contactIds, NullableValueHelper.yay(ref groupId));
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> MoveContacts(ApiParams parameters)
    {
        var request = RequestBinder.Bind<ContactIdsRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        List<int> contactIds = SelfInstanceHolder206.ahos(request);
        int? groupId = SelfInstanceHolder207.ahou(request);
        await SelfInstanceHolder231.ahqq(addressBook, contactIds, NullableValueHelper.yay(ref groupId));
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> GetGroups(ApiParams parameters)
    {
        // Each group count is mapped to a GroupItemObj; its first two fields come from the group
        // of that item and the third from the item itself.
        List<ContactGroupCount> groups = await SelfInstanceHolder229.ahqm(AddressBookVM);
        return ApiResultWrapper.Wrap(groups.Select(item =>
        {
            var groupItem = new GroupItemObj();
            SelfInstanceHolder185.ahnc(groupItem, evy.acxi(SelfInstanceHolder184.ahna(item)));
            SelfInstanceHolder186.ahne(groupItem, evz.acxk(SelfInstanceHolder184.ahna(item)));
            SelfInstanceHolder188.ahni(groupItem, SelfInstanceHolder187.ahng(item));
            return groupItem;
        }).ToList());
    }

    private async Task<ApiResult> CreateGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        ContactGroup group = await SelfInstanceHolder216.ahpm(AddressBookVM, SelfInstanceHolder215.ahpk(request));
        var groupItem = new GroupItemObj();
        SelfInstanceHolder185.ahnc(groupItem, evy.acxi(group));
        SelfInstanceHolder186.ahne(groupItem, evz.acxk(group));
        // A group that was just created is reported with a count of 0 instead of querying the
        // address book again.
        SelfInstanceHolder188.ahni(groupItem, 0);
        return ApiResultWrapper.Wrap(groupItem);
    }

    private async Task<ApiResult> RenameGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        int? groupId = SelfInstanceHolder221.ahpw(request);
        await SelfInstanceHolder232.ahqs(addressBook, NullableValueHelper.yay(ref groupId), SelfInstanceHolder215.ahpk(request));
        return ApiResultFactory.Empty();
    }

    private async Task<ApiResult> DeleteGroup(ApiParams parameters)
    {
        var request = RequestBinder.Bind<GroupRequestObj>(ApiParamsMapper.GetData(parameters));
        var addressBook = AddressBookVM;
        int? groupId = SelfInstanceHolder221.ahpw(request);
        await SelfInstanceHolder222.ahpy(addressBook, NullableValueHelper.yay(ref groupId));
        return ApiResultFactory.Empty();
    }

    /// <summary>
    /// Copies two request fields into a new option, then appends one ContactFilter for each filter
    /// item, keeping the request's order.
    /// </summary>
    internal static ContactSearchOption BuildSearchOption(ContactSearchRequestObj request)
    {
        var option = new ContactSearchOption();
        SelfInstanceHolder168.ahlu(option, SelfInstanceHolder167.ahls(request));
        SelfInstanceHolder170.ahly(option, SelfInstanceHolder169.ahlw(request));
        foreach (FilterItemObj item in SelfInstanceHolder171.ahma(request))
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a ContactFilterType member, or ArgumentNullException for null, so one bad filter
            // makes the whole search fail. Numeric strings are accepted even when they match no
            // defined member.
            var filterType = (ContactFilterType)Enum.Parse(typeof(ContactFilterType), SelfInstanceHolder174.ahmg(item));
            // Filters are added to the list held by the option, so the option must supply a
            // non-null list before this loop runs.
            var filters = SelfInstanceHolder175.ahmi(option);
            var filter = new ContactFilter();
            SelfInstanceHolder177.ahmm(filter, filterType);
            SelfInstanceHolder179.ahmq(filter, SelfInstanceHolder178.ahmo(item));
            filters.Add(filter);
        }
        return option;
    }
}
