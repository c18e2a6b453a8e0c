/*
 * Shows the members of one contact group in a web page window and passes every call from the page
 * to the address-book handler unchanged.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Services;
using LanvaNo.Web.Apps.Contacts;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// ContactGropMemberListWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ContactGroupMemberListWindow : WebWindowBase
    {
        protected override string PageUrl => BuildPageUrl();

        private string BuildPageUrl()
        {
            var url = ApiEnv.AppWebUrl;
            var path = "/Contacts/ContactGroupMemberListChildren";
            var query = AppWebQueryUtil.CreateWebQuery();
            query.Add("en", AppSettings.IsEnglish ? "1" : "0");
            query.Add("type", "addressBookEdit");
            // Doubled braces emit literal braces, so a group id of 7 yields the JSON text { "id":
            // 7 } as the data parameter.
            query.Add("data", $"{{ \"id\": {ContactGroupUtil.GetId(contactGroup)} }}");
            query.Add("title", ContactGroupUtil.GetTitle(contactGroup));

            // Language, type, data and title all travel in the query string appended to the group
            // member list path.
            var queryString = AppWebQueryUtil.BuildQueryString(query);
            return AppWebUrlUtil.CreateAppUrl(ApiEnv.AppWebFolder, path + "?" + queryString);
        }

        public override async Task<ApiResult> OnApiCall(ApiParams param)
        {
            return await addressBookHandler.OnApiCall(param);
        }
    }
}
