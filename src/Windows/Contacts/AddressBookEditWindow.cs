using LanvaNo.Types.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.Web.Apps;
using Jaldevo.App.Windows;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Contacts;
using Newtonsoft.Json;
namespace LanvaNo.Windows.Contacts;

public partial class AddressBookEditWindow : ApiWindowBase
{
    /// <summary>
    /// 주소록 ID.
    /// </summary>
    public int ContactId { get; private set; }

    /// <inheritdoc />
    protected override string PageUrl => BuildPageUrl();

    /// <summary>
    /// 저장 시 생성된 연락처.
    /// </summary>
    public Contact? SavedContact { get; private set; }

    /// <summary>
    /// Builds the page address: the query string carries the theme, mode, contact and group, and
    /// the fragment selects the contact view.
    /// </summary>
    private string BuildPageUrl()
    {
        UriBuilder sb = new();
        sb.Path = App.GetPageUrl(AppType.JS);

        Dictionary<string, string> args = new();
        // The page's dark theme follows the system high-contrast setting.
        args.Add("isDarkTheme", System.Windows.SystemParameters.HighContrast ? "true" : "false");

        args.Add("mode", modeParam);

        args.Add("contactId", contactIdParam);

        args.Add("groupId", groupIdParam);

        sb.Query = sb.BuildUrlQueryString(args);
        
        // The leading slash makes the path replace the base path, so only the scheme, host and
        // port survive from the builder; the query is carried over explicitly.
        return new Uri(sb.Uri, $"/view/index.html{sb.Uri.Query}#/contact").ToString();
    }

    /// <summary>
    /// 연락처 편집 창을 보인다. 이미 열려 있는 창이 있다면 그 창을 최상위로 보여 준다.
    /// </summary>
    public static void Open(int contactId, int? groupId, Window? owner = null)
    {
        // Reuses a live window for the same contact instead of opening a second editor for it.
        var win = FindOpenedEditWindow(contactId);
        if (win != null)
        {
            win.Show();
            win.Activate();
            return;
        }

        new AddressBookEditWindow(contactId, groupId, owner).Show();
    }


    private static AddressBookEditWindow? FindOpenedEditWindow(int contactId)
    {
        // Id 0 is never matched, so every such request opens its own window.
        if (contactId == 0) return null;

        foreach( var x in Application.Current.Windows.OfType<AddressBookEditWindow>())
        {
            if(x.ContactId != contactId) continue;
            // A closed window can still be listed, so it is skipped rather than shown again.
            if(x.IsClosed) continue;
            return x;
        }
        return null;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public AddressBookEditWindow(Contact initialContact, Window? owner = null) : this(initialContact.Id, default, owner)
    {
        this.initialContact = initialContact;
    }

    /// <summary>
    /// Called by jsbridge external service.
    /// </summary>
    public override async Task<ApiResult> InvokeApi(ApiParams param)
    {
        var method = param.Header.Get("method");

        // A GET from the page is the close signal, not a data request.
        if (method == HttpMethod.Get.Method)
        {
            return CloseEditWindow(param);
        }

        // When an initial contact was supplied, the page's read gets it, so the new contact's
        // fields start from its name and address; saving goes to the handler as any other.
        if (initialContact != null && string.IsNullOrEmpty(method))
        {
            return ApiResult.Success(initialContact);
        }

        var res = await addressBookHandler.EditContactAsync(param);
        if (method == HttpMethod.Post.Method || method == HttpMethod.Put.Method)
        {
            // Keeps the saved contact only for POST and PUT, and only when the result holds a
            // Contact.
            SavedContact = res.ResultObj as Contact;
        }

        return res;
    }
    
    private ApiResult CloseEditWindow(ApiParams param)
    {
        var body = param.Body.FromJson<ContactEditRequestObj>();

        // Closing runs later on the UI thread, so the page gets its success reply first.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (IsModal)
            {
                // Setting DialogResult closes a modal window; only the "save" action reports true.
                DialogResult = body.Action == "save";
            }
            else
            {
                Close();
            }
        }));

        return ApiResult.Success();
    }

}
