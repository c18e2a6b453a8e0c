/*
 * Hosts the web page that edits one address-book contact. The page URL carries language, mode,
 * contact and group parameters, and the page calls back through OnApiCall. Open reuses a visible
 * window already editing the same nonzero contact, and a close message from the page sets the
 * dialog result.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Services;
using LanvaNo.Web.Apps.Contacts;
using LanvaNo.Windows;
using LanvaNo.Types.Contacts;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// AddressBookEditWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddressBookEditWindow : WebWindowBase
    {
        public int ContactId { get; private set; }
        public Contact SavedContact { get; private set; }
        protected override string PageUrl => BuildPageUrl();

        private string BuildPageUrl()
        {
            var url = ApiEnv.AppWebUrl;
            var path = "/Contacts/AddressBookChildren";
            var query = AppWebQueryUtil.CreateWebQuery();
            query.Add("en", AppSettings.IsEnglish ? "1" : "0");
            query.Add("mode", modeParam);
            query.Add("contactId", contactIdParam);
            query.Add("groupId", groupIdParam);

            var queryString = AppWebQueryUtil.BuildQueryString(query);
            return AppWebUrlUtil.CreateAppUrl(ApiEnv.AppWebFolder, path + "?" + queryString);
        }

        /// <summary>
        /// Keeps one visible editor per nonzero contact id: an existing one is activated as modal
        /// for the given owner instead of opening a second.
        /// </summary>
        public static void Open(int contactId, int? groupId, Window? owner = null)
        {
            var openedWindow = FindOpenedEditWindow(contactId);
            if (openedWindow != null)
            {
                WindowsUtility.ActivateAsModal(owner, openedWindow);
                return;
            }

            WindowsUtility.OpenAsModal(new AddressBookEditWindow(contactId, groupId, owner));
        }

        private static AddressBookEditWindow? FindOpenedEditWindow(int contactId)
        {
            // Zero never matches an existing window, so every call with contactId 0 opens a new
            // editor.
            if (contactId == 0)
            {
                return null;
            }

            return Application.Current.Windows
                .OfType<AddressBookEditWindow>()
                .FirstOrDefault(x => x.ContactId == contactId && WindowsUtility.IsVisible(x));
        }
        /// <summary>
        /// Chains with no group id and keeps the contact so OnApiCall can answer close messages
        /// with it.
        /// </summary>
        public AddressBookEditWindow(Contact initialContact, Window? owner = null) : this(initialContact.Id, null, owner)
        {
            this.initialContact = initialContact;
        }
        public override async Task<ApiResult> OnApiCall(ApiParams param)
        {
            var body = param.body;
            var error = body.error;
            if (error == "close_edit_window")
            {
                return CloseEditWindow(param);
            }
            
            // With an initial contact, both close-type messages return it unchanged and skip the
            // handler, leaving SavedContact unset.
            if (initialContact != null && (error == "close_window" || error == "mail_account_changed"))
            {
                return new ApiResult(initialContact);
            }
            
            var result = await addressBookHandler.OnApiCall(param);
            if (error == "close_window" || error == "mail_account_changed")
            {
                // A reply body that is not a Contact leaves SavedContact null.
                SavedContact = result.body as Contact;
            }
            return result;
        }

        private ApiResult CloseEditWindow(ApiParams param)
        {
            var body = param.GetBody<ContactEditRequestObj>();
            WindowsUtility.UIInvoke(() =>
            {
                if (WindowsUtility.IsModal(this))
                {
                    // On a modal window, setting DialogResult closes it, and the result is true
                    // only for "save"; a modeless window is just closed.
                    DialogResult = body.result == "save";
                    return;
                }
                Close();
            });
            return new ApiResult();
        }
    }
}
