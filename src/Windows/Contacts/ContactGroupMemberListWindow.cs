using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Web.Apps;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Windows.Contacts;

/// <summary>
/// 그룹 멤버 확인 창
/// </summary>
public partial class ContactGroupMemberListWindow : ApiWindowBase
{
    /// <inheritdoc />
    protected override string PageUrl => BuildPageUrl();

    /// <summary>
    /// The parameter names come from fields here, and the group id and name are passed so the page
    /// can show that group.
    /// </summary>
    private string BuildPageUrl()
    {
        UriBuilder sb = new();
        sb.Path = App.GetPageUrl(AppType.JS);

        Dictionary<string, string> args = new();
        args.Add("isDarkTheme", System.Windows.SystemParameters.HighContrast ? "true" : "false");

        args.Add(modeParam, "groupMemberList");
        args.Add(groupIdParam, contactGroup.Id.ToString());
        args.Add(groupNameParam, contactGroup.Name);

        sb.Query = sb.BuildUrlQueryString(args);

        // The fragment selects the member-list view; the leading slash drops the builder's base
        // path and query, so the query is carried over explicitly.
        return new Uri(sb.Uri, $"/view/index.html{sb.Uri.Query}#/group/member-list").ToString();
    }

    /// <summary>
    /// Called by jsbridge external service.
    /// </summary>
    public override async Task<ApiResult> InvokeApi(ApiParams param)
    {
        // Every page request goes to the group handler unchanged, and its result is returned as
        // is.
        var ret = await addressBookHandler.EditContactGroupAsync(param);
        return ret;
    }
}
