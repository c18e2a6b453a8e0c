using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Web.Apps.Contacts;

// The plainest members that ContactWebHandler calls by these names (README: proxy helpers): each
// reads or sets a field of a request or answer object of Contacts.cs, or hands on to AddressBookVM.
public partial class ContactWebHandler
{
    // The address book page's view model, the access check and its refusals.
    private static class ewa { public static AddressBookVM acxm(ViewModelLocator locator) => locator.ContactVM; }

    private static class ConfigValueReader { public static LanvaNo.ViewModel.SignInVM vtu(ViewModelLocator locator) => locator.Account; }

    /// <summary>The address book is the signed-in user's: he must be signed in, as the area page asks.</summary>
    private static class AccessChecker2 { public static bool xjo(LanvaNo.ViewModel.SignInVM account) => account?.IsSignedIn == true; }

    private static class ExceptionFactory6 { public static Exception adlu() => new UnauthorizedAccessException("Sign in to use the address book."); }

    private static class ExceptionFactory4 { public static Exception aans() => new NotSupportedException("The address book has no such method."); }

    /// <summary>Starts reading the address book (once it is read, nothing happens); its loading status tells the page how it went.</summary>
    private static class SelfInstanceHolder165 { public static void ahlo(AddressBookVM vm) => _ = vm.LoadGroupAsync(null); }

    // The status and refresh actions.
    private static class SelfInstanceHolder160 { public static LoadingStatus ahle(AddressBookVM vm) => vm.LoadingStatus; }

    private static class fba { public static int adhm(LoadingStatus status) => (int)status; }

    private static class fbc { public static string adhq(LoadingStatus status) => status.GetDescription(); }

    private static class SelfInstanceHolder162 { public static void ahli(ContactStatusMessageObj message, string code) => message.Code = code; }

    private static class SelfInstanceHolder163 { public static void ahlk(ContactStatusMessageObj message, string text) => message.Message = text; }

    private static class SelfInstanceHolder164 { public static void ahlm(AddressBookVM vm) => _ = vm.RefreshAsync(); }

    private static class SelfInstanceHolder203 { public static ApiResult ahom(ContactWebHandler handler) => handler.GetStatus(); }

    private static class SelfInstanceHolder204 { public static ApiResult ahoo(ContactWebHandler handler) => handler.RefreshAddressBook(); }

    // The methods, in DispatchRequest's order: contacts, then (after the settings) groups.
    private static class SelfInstanceHolder233 { public static Task<ApiResult> ahqu(ContactWebHandler handler, ApiParams p) => handler.SearchContacts(p); }

    private static class SelfInstanceHolder234 { public static Task<ApiResult> ahqw(ContactWebHandler handler, ApiParams p) => handler.GetContact(p); }

    private static class SelfInstanceHolder235 { public static Task<ApiResult> ahqy(ContactWebHandler handler, ApiParams p) => handler.CreateContact(p); }

    private static class SelfInstanceHolder236 { public static Task<ApiResult> ahra(ContactWebHandler handler, ApiParams p) => handler.UpdateContact(p); }

    private static class SelfInstanceHolder237 { public static Task<ApiResult> ahrc(ContactWebHandler handler, ApiParams p) => handler.DeleteContacts(p); }

    private static class SelfInstanceHolder238 { public static Task<ApiResult> ahre(ContactWebHandler handler, ApiParams p) => handler.CheckEmailExists(p); }

    private static class SelfInstanceHolder240 { public static Task<ApiResult> ahri(ContactWebHandler handler, ApiParams p) => handler.GetGroups(p); }

    private static class SelfInstanceHolder241 { public static Task<ApiResult> ahrk(ContactWebHandler handler, ApiParams p) => handler.CreateGroup(p); }

    private static class SelfInstanceHolder242 { public static Task<ApiResult> ahrm(ContactWebHandler handler, ApiParams p) => handler.RenameGroup(p); }

    private static class SelfInstanceHolder243 { public static Task<ApiResult> ahro(ContactWebHandler handler, ApiParams p) => handler.DeleteGroup(p); }

    private static class SelfInstanceHolder244 { public static Task<ApiResult> ahrq(ContactWebHandler handler, ApiParams p) => handler.AddContactsToGroup(p); }

    private static class SelfInstanceHolder245 { public static Task<ApiResult> ahrs(ContactWebHandler handler, ApiParams p) => handler.MoveContacts(p); }

    /// <summary>The settings that the page's requests name values of: the CSV layouts and the filter types.</summary>
    private static class cdq { public static object xmw() => new { TranslationTypes = Enum.GetNames<ContactTranslationType>(), FilterTypes = Enum.GetNames<ContactFilterType>() }; }

    /// <summary>The id that the request must give.</summary>
    private static class NullableValueHelper { public static int yay(ref int? value) => value.Value; }

    // The search: its request, option, filters and answer.
    private static class SelfInstanceHolder167 { public static string ahls(ContactSearchRequestObj r) => r.OrderBy; }

    private static class SelfInstanceHolder168 { public static void ahlu(ContactSearchOption o, string v) => o.OrderBy = v; }

    private static class SelfInstanceHolder169 { public static string ahlw(ContactSearchRequestObj r) => r.OrderDir; }

    private static class SelfInstanceHolder170 { public static void ahly(ContactSearchOption o, string v) => o.OrderDir = v; }

    private static class SelfInstanceHolder171 { public static List<FilterItemObj> ahma(ContactSearchRequestObj r) => r.Filters ?? new List<FilterItemObj>(); }

    private static class SelfInstanceHolder174 { public static string ahmg(FilterItemObj item) => item.Type; }

    private static class SelfInstanceHolder175 { public static List<ContactFilter> ahmi(ContactSearchOption o) => o.Filters; }

    private static class SelfInstanceHolder177 { public static void ahmm(ContactFilter f, ContactFilterType type) => f.Type = type; }

    private static class SelfInstanceHolder178 { public static string ahmo(FilterItemObj item) => item.Keyword; }

    private static class SelfInstanceHolder179 { public static void ahmq(ContactFilter f, string keyword) => f.Keyword = keyword; }

    private static class SelfInstanceHolder190 { public static int? ahnm(ContactSearchRequestObj r) => r.GroupId; }

    private static class SelfInstanceHolder191 { public static int? ahno(ContactSearchRequestObj r) => r.Skip; }

    private static class SelfInstanceHolder192 { public static int? ahnq(ContactSearchRequestObj r) => r.Fetch; }

    private static class SelfInstanceHolder193
    {
        public static Task<ContactSearchResult> ahns(AddressBookVM vm, ContactSearchOption option, int? groupId, int? skip, int? fetch) => vm.SearchContacts(option, groupId, skip, fetch);
    }

    private static class SelfInstanceHolder198 { public static int ahoc(ContactSearchResult found) => found.Total; }

    private static class SelfInstanceHolder199 { public static void ahoe(ContactsResultObj result, int total) => result.Total = total; }

    private static class SelfInstanceHolder200 { public static List<Contact> ahog(ContactSearchResult found) => found.Items; }

    private static class SelfInstanceHolder201 { public static void ahoi(ContactsResultObj result, List<Contact> items) => result.Items = items; }

    // Contacts.
    private static class SelfInstanceHolder227 { public static int? ahqi(ContactEditRequestObj r) => r.contactId; }

    private static class SelfInstanceHolder228 { public static Task<Contact> ahqk(AddressBookVM vm, int contactId) => vm.GetContact(contactId); }

    private static class SelfInstanceHolder209 { public static Contact ahoy(ContactSaveRequestObj r) => r.Contact; }

    private static class SelfInstanceHolder210 { public static int? ahpa(ContactSaveRequestObj r) => r.GroupId; }

    private static class SelfInstanceHolder211 { public static Task<Contact> ahpc(AddressBookVM vm, Contact contact, int? groupId) => vm.CreateContact(contact, groupId); }

    private static class SelfInstanceHolder246 { public static Task<Contact> ahru(AddressBookVM vm, Contact contact) => vm.UpdateContact(contact); }

    private static class SelfInstanceHolder206 { public static List<int> ahos(ContactIdsRequestObj r) => r.contactIds; }

    private static class SelfInstanceHolder207 { public static int? ahou(ContactIdsRequestObj r) => r.folderId; }

    private static class SelfInstanceHolder220 { public static Task ahpu(AddressBookVM vm, List<int> contactIds) => vm.DeleteContacts(contactIds); }

    private static class SelfInstanceHolder223 { public static string ahqa(EmailRequestObj r) => r.Email; }

    private static class SelfInstanceHolder224 { public static Task<bool> ahqc(AddressBookVM vm, string email) => vm.ExistsEmail(email, 0); }

    private static class SelfInstanceHolder226 { public static void ahqg(ExistsResultObj result, bool exists) => result.Exists = exists; }

    private static class SelfInstanceHolder208 { public static Task ahow(AddressBookVM vm, List<int> contactIds, int groupId) => vm.AddContactsToGroup(contactIds, groupId); }

    private static class SelfInstanceHolder231 { public static Task ahqq(AddressBookVM vm, List<int> contactIds, int groupId) => vm.MoveContacts(contactIds, groupId); }

    // Groups.
    private static class SelfInstanceHolder229 { public static Task<List<ContactGroupCount>> ahqm(AddressBookVM vm) => vm.GetGroups(); }

    private static class SelfInstanceHolder184 { public static ContactGroup ahna(ContactGroupCount item) => item.Group; }

    private static class SelfInstanceHolder187 { public static int ahng(ContactGroupCount item) => item.Count; }

    private static class evy { public static int? acxi(ContactGroup group) => group.Id; }

    private static class evz { public static string acxk(ContactGroup group) => group.Name; }

    private static class SelfInstanceHolder185 { public static void ahnc(GroupItemObj item, int? id) => item.Id = id; }

    private static class SelfInstanceHolder186 { public static void ahne(GroupItemObj item, string name) => item.GroupName = name; }

    private static class SelfInstanceHolder188 { public static void ahni(GroupItemObj item, int count) => item.Count = count; }

    private static class SelfInstanceHolder215 { public static string ahpk(GroupRequestObj r) => r.GroupName; }

    private static class SelfInstanceHolder216 { public static Task<ContactGroup> ahpm(AddressBookVM vm, string name) => vm.CreateGroup(name); }

    private static class SelfInstanceHolder221 { public static int? ahpw(GroupRequestObj r) => r.GroupId; }

    private static class SelfInstanceHolder232 { public static Task ahqs(AddressBookVM vm, int groupId, string name) => vm.RenameGroup(groupId, name); }

    private static class SelfInstanceHolder222 { public static Task ahpy(AddressBookVM vm, int groupId) => vm.DeleteGroup(groupId); }
}
