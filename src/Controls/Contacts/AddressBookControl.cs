/*
 * Hosts the HTML address book page and serves the API calls that page makes back into the app. Run
 * sends the page's known actions (edit, mail, circulation, import/export, selection) to handlers
 * in this class and passes every other method to contactWebHandler. Handlers that pick contacts or
 * groups raise this control's events for the hosting window to act on. ContactManager change
 * events are turned into refresh messages for the page. Import and export each keep one worker in
 * a field that blocks a second run and is cleared when the background work ends.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using Jaldevo.Core;
using LanvaNo.Core;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.Apps.Contacts;
using LanvaNo.Windows.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MsWindow = System.Windows.Window;

namespace LanvaNo.Controls.Contacts
{
    public partial class AddressBookControl : BrowserControlBase
    {
        /// <summary>
        /// Default false; read by GetUrlParams, where true makes the page read-only and lets
        /// AllowSelectGroup apply.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register(nameof(SelectionMode), typeof(bool), typeof(AddressBookControl), new PropertyMetadata(false));

        /// <summary>
        /// Default false; when true, GetUrlParams hides the page's send-email action.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(AddressBookControl), new PropertyMetadata(false));

        /// <summary>
        /// Default true; only has an effect in selection mode, where false hides the add-group
        /// control.
        /// </summary>
        public static readonly DependencyProperty AllowSelectGroupProperty =
            DependencyProperty.Register(nameof(AllowSelectGroup), typeof(bool), typeof(AddressBookControl), new PropertyMetadata(true));

        public bool SelectionMode
        {
            get { return (bool)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool AllowSelectGroup
        {
            get { return (bool)GetValue(AllowSelectGroupProperty); }
            set { SetValue(AllowSelectGroupProperty, value); }
        }

        /// <summary>
        /// Mail and circulation events carry the resolved contacts; the group variants also carry
        /// the group when the request resolved to one.
        /// </summary>
        public event Action<List<Contact>> SendEmailWithContactsClicked;
        public event Action<ContactGroup, List<Contact>> SendEmailWithGroupClicked;
        public event Action<List<Contact>> NewCirculationWithContactsClicked;
        public event Action<ContactGroup, List<Contact>> NewCirculationWithGroupClicked;
        /// <summary>
        /// Raised only from selection-mode requests (submit contacts, submit group, cancel);
        /// nothing happens if no one subscribes.
        /// </summary>
        public event Action<List<Contact>> ContactsSelected;
        public event Action<ContactGroup> GroupSelected;
        public event Action SelectionCanceled;

        private ViewModel.Contacts.AddressBookVM AddressBookVM =>
            MessageLauncher.ViewModelFactory.GetInstance().AddressBookVM;

        /// <summary>
        /// The runtime type name, used as the log tag and as the payload of loading-status refresh
        /// messages.
        /// </summary>
        private string addressBookHandler => GetType().Name;

        private string BuildPageUrl()
        {
            var urlWithParams = HtmlResource.Current.ResourceUrl(HtmlResource.AddressBook_Html, ResourceVersion, GetUrlParams());
            return Util.GetUri(Util.UrlHost_AppDomain, urlWithParams);
        }

        /// <summary>
        /// The three dependency properties are read here, when the page URL is built. Example:
        /// SelectionMode true, AllowSelectGroup false, ReadOnly false gives culture, readOnly=true
        /// and addGroupVisible=false.
        /// </summary>
        private Dictionary<string, string> GetUrlParams()
        {
            var urlParams = new Dictionary<string, string>();
            // A Chinese culture selects "zh"; any other, or none, falls back to "en".
            Util.AddKeyValue(urlParams, "culture", Util.GetLanguageName(Web.Asset.AssetLoader.Culture) == "zh" ? "zh" : "en");
            if (SelectionMode)
            {
                Util.AddKeyValue(urlParams, "readOnly", "true");
                if (!AllowSelectGroup)
                {
                    Util.AddKeyValue(urlParams, "addGroupVisible", "false");
                }
            }
            if (ReadOnly)
            {
                Util.AddKeyValue(urlParams, "sendEmailVisible", "false");
            }
            return urlParams;
        }

        /// <summary>
        /// Subscribes to the ContactManager singleton; each call must be matched by
        /// UnregisterContactManagerEvents, or the singleton keeps this control referenced and keeps
        /// sending it refreshes.
        /// </summary>
        private void RegisterContactManagerEvents()
        {
            ContactManager.Instance.ContactLoadingStatusChanged += ContactManager_ContactLoadingStatusChanged;
            ContactManager.Instance.ContactChanged += ContactManager_ContactChanged;
        }

        private void UnregisterContactManagerEvents()
        {
            ContactManager.Instance.ContactLoadingStatusChanged -= ContactManager_ContactLoadingStatusChanged;
            ContactManager.Instance.ContactChanged -= ContactManager_ContactChanged;
        }

        /// <summary>
        /// The status value is ignored; any loading change asks the page to refresh its contact
        /// tree, with the handler name as the message.
        /// </summary>
        private void ContactManager_ContactLoadingStatusChanged(object sender, LoadingStatus status)
        {
            var message = Util.CreateMessage(addressBookHandler);
            Util.Invoke(() => Util.SendMessage(this, Definition.Message_RefreshContactTree, message));
        }

        /// <summary>
        /// Refresh payload: Scope holds the account id prefix and ContactId is the contact to
        /// focus, or null.
        /// </summary>
        private class ContactRefreshMessageObj
        {
            public string Scope { get; set; }
            public int? ContactId { get; set; }
        }

        /// <summary>
        /// The scope is the personal prefix when e is one of the three personal folder types, and
        /// the public prefix otherwise. The focus id is worked out before the Util.Invoke call.
        /// </summary>
        private void ContactManager_ContactChanged(object sender, ContactChangedEventArgs e)
        {
            var scope = e is AllPersonalContactsFolder || e is PersonalContactsFolder || e is AllPersonalContactsPersonalOnlyFolder ?
                Definition.PersonalAccountIdPrefix :
                Definition.PublicAccountIdPrefix;
            var focusContactId = FindFocusContactId(e);

            Util.Invoke(() =>
            {
                Util.SendMessage(this, Definition.Message_RefreshContactTree, new ContactRefreshMessageObj()
                {
                    Scope = scope,
                    ContactId = focusContactId
                });
            });
        }

        /// <summary>
        /// Returns the id of the last contact in a ContactsChangedEventArgs that asks for focus.
        /// For example, contacts with ids 4 and 9 give 9. Any other event type, ShouldFocus false,
        /// or an empty list gives null.
        /// </summary>
        private static int? FindFocusContactId(ContactChangedEventArgs e)
        {
            var contactsChanged = e as ContactsChangedEventArgs;
            if (contactsChanged == null || !contactsChanged.ShouldFocus || contactsChanged.Contacts.Count <= 0)
            {
                return null;
            }
            return contactsChanged.Contacts[contactsChanged.Contacts.Count - 1].Id;
        }

        /// <summary>
        /// Non-null only while an import is set up or running; ImportContactsFromFile uses it as a
        /// guard, and CancelImport uses it to reach the running import.
        /// </summary>
        private ContactImporter contactImporter;

        /// <summary>
        /// Counterpart of contactImporter for export, cleared in the same way when the export task
        /// ends.
        /// </summary>
        private ContactExporter contactExporter;

        private class ContactImportStartedMessageObj
        {
            public string GroupName { get; set; }
        }

        /// <summary>
        /// Sent when the import ends, with the importer's counts and error message.
        /// </summary>
        private class ContactImportCompletedMessageObj
        {
            public int SuccessCount { get; set; }
            public int TotalCount { get; set; }
            public int FailedCount { get; set; }
            public int DuplicatedCount { get; set; }
            public string ErrorMessage { get; set; }
        }

        private class ContactExportStartedMessageObj
        {
            public bool HasGroup { get; set; }
        }

        /// <summary>
        /// FailedNames holds the full names of the contacts that could not be exported.
        /// </summary>
        private class ContactExportCompletedMessageObj
        {
            public int SuccessCount { get; set; }
            public int TotalCount { get; set; }
            public int FailedCount { get; set; }
            public List<string> FailedNames { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// translationType must be the name of a ContactTranslationType member, or Enum.Parse
        /// throws. The result comes back once the dialog step finishes, before the fire-and-forget
        /// import is done.
        /// </summary>
        private async Task<ApiResult> ImportContacts(ApiParams param)
        {
            var body = RequestBinder.FromJson<ImportExportRequestObj>(param.Body);
            var translationType = (ContactTranslationType)Enum.Parse(typeof(ContactTranslationType), body.translationType);
            await ImportContactsFromFile(translationType, body.folderId);
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// Does nothing if no import is active; the page gets the same empty result either way.
        /// </summary>
        private ApiResult CancelImport()
        {
            if (contactImporter != null)
            {
                contactImporter.Cancel();
            }

            return Util.GetEmptyApiResult();
        }

        private async Task<ApiResult> ExportContacts(ApiParams param)
        {
            var body = RequestBinder.FromJson<ImportExportRequestObj>(param.Body);
            var translationType = (ContactTranslationType)Enum.Parse(typeof(ContactTranslationType), body.translationType);
            await ExportContactsToFile(translationType, body.folderId);
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// Uses Explorer's /select switch with the path quoted, so it opens the containing folder
        /// with the exported file highlighted.
        /// </summary>
        private static void OpenExportedFolder(string path)
        {
            var parameters = $"/select,{Util.DoubleQuotes(path)}";

            Util.OpenProcess("explorer.exe", parameters, useShell: true);
        }

        private ApiResult CancelExport()
        {
            if (contactExporter != null)
            {
                contactExporter.Cancel();
            }

            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// The method name comes from the request's method parameter. Only names known to
        /// FindControlMethod run here, through DispatcherInvoker at Normal priority.
        /// </summary>
        public override Task<ApiResult> Run(ApiParams param)
        {
            Func<ApiParams, Task<ApiResult>> controlMethod = FindControlMethod(param.Params.GetString(Definition.ApiParam_Method));

            // The address book's data requests (list, search, groups, status...) go to its handler.
            if (controlMethod == null)
            {
                return contactWebHandler.Run(param);
            }

            return DispatcherInvoker.Invoke(() => controlMethod(param), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Maps a page method name to a handler, or returns null for names this class does not
        /// serve. Cancel, selection and help routes skip WithLogging; the others log the method
        /// name before running. AddContact and EditContact share one handler.
        /// </summary>
        private Func<ApiParams, Task<ApiResult>> FindControlMethod(string apiMethod)
        {
            Func<ApiParams, Task<ApiResult>> WithLogging(Func<ApiParams, Task<ApiResult>> method)
            {
                return param =>
                {
                    Util.Log(addressBookHandler, apiMethod);
                    return method(param);
                };
            }

            switch (apiMethod)
            {
                case Definition.AppAddressBook_CancelImport:
                    return _ => Task.FromResult(CancelImport());
                case Definition.AppAddressBook_CancelExport:
                    return _ => Task.FromResult(CancelExport());
                case Definition.AppAddressBook_CancelSelection:
                    return param => Task.FromResult(CancelSelection(param));
                case Definition.AppAddressBook_OpenHelp:
                    return param => Task.FromResult(OpenHelp(param));
                case Definition.AppAddressBook_EditContact:
                    return WithLogging(param => Task.FromResult(EditContact(param)));
                case Definition.AppAddressBook_SendEmail:
                    return WithLogging(SendEmail);
                case Definition.AppAddressBook_Circulation:
                    return WithLogging(Circulation);
                case Definition.AppAddressBook_ImportContacts:
                    return WithLogging(ImportContacts);
                case Definition.AppAddressBook_AddContact:
                    return WithLogging(param => Task.FromResult(EditContact(param)));
                case Definition.AppAddressBook_GetMailAccounts:
                    return WithLogging(param => Task.FromResult(GetMailAccounts(param)));
                case Definition.AppAddressBook_ImportFromAccount:
                    return WithLogging(ImportFromAccount);
                case Definition.AppAddressBook_ExportContacts:
                    return WithLogging(ExportContacts);
                case Definition.AppAddressBook_SubmitContacts:
                    return WithLogging(SubmitContacts);
                case Definition.AppAddressBook_SubmitGroup:
                    return WithLogging(SubmitGroup);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A request without contactId passes 0. The window is given the window that contains this
        /// control.
        /// </summary>
        private ApiResult EditContact(ApiParams param)
        {
            var body = RequestBinder.FromJson<ContactEditRequestObj>(param.Body);
            Util.Invoke(() => AddressBookEditWindow.Open(body.contactId.GetValueOrDefault(), body.folderId, Window.GetWindow(this)));
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// GetContactTargets resolves the ids and folder. If the result carries a group, the group
        /// event is raised; otherwise the contacts-only event is raised.
        /// </summary>
        private async Task<ApiResult> SendEmail(ApiParams param)
        {
            var body = RequestBinder.FromJson<ContactIdsRequestObj>(param.Body);
            var targets = await AddressBookVM.GetContactTargets(body.contactIds, body.folderId);
            Util.Invoke(() =>
            {
                if (targets.Group != null)
                {
                    SendEmailWithGroupClicked?.Invoke(targets.Group, targets.Contacts);
                }
                else
                {
                    SendEmailWithContactsClicked?.Invoke(targets.Contacts);
                }
            });
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// Same resolution and group-or-contacts choice as SendEmail, but raises the circulation
        /// events.
        /// </summary>
        private async Task<ApiResult> Circulation(ApiParams param)
        {
            var body = RequestBinder.FromJson<ContactIdsRequestObj>(param.Body);
            var targets = await AddressBookVM.GetContactTargets(body.contactIds, body.folderId);
            Util.Invoke(() =>
            {
                if (targets.Group != null)
                {
                    NewCirculationWithGroupClicked?.Invoke(targets.Group, targets.Contacts);
                }
                else
                {
                    NewCirculationWithContactsClicked?.Invoke(targets.Contacts);
                }
            });
            return Util.GetEmptyApiResult();
        }

        private async Task<ApiResult> SubmitContacts(ApiParams param)
        {
            var body = RequestBinder.FromJson<ContactIdsRequestObj>(param.Body);
            var targets = await AddressBookVM.GetContactTargets(body.contactIds, body.folderId);
            Util.Invoke(() => ContactsSelected?.Invoke(targets.Contacts));
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// Expects folderId to have a value; calling .Value on a null one throws
        /// InvalidOperationException.
        /// </summary>
        private async Task<ApiResult> SubmitGroup(ApiParams param)
        {
            var body = RequestBinder.FromJson<ContactIdsRequestObj>(param.Body);
            var group = await AddressBookVM.GetGroupById(body.folderId.Value);
            Util.Invoke(() => GroupSelected?.Invoke(group));
            return Util.GetEmptyApiResult();
        }

        private ApiResult CancelSelection(ApiParams param)
        {
            Util.Invoke(() => SelectionCanceled?.Invoke());
            return Util.GetEmptyApiResult();
        }

        private ApiResult OpenHelp(ApiParams param)
        {
            Util.Invoke(() => Util.OpenUri(Definition.AddressBookHelpUri));
            return Util.GetEmptyApiResult();
        }

        /// <summary>
        /// Returns at once if an import is already under way. The group is loaded before the dialog
        /// opens.
        /// </summary>
        private async Task ImportContactsFromFile(ContactTranslationType translationType, int? groupId)
        {
            if (contactImporter != null)
            {
                return;
            }

            await AddressBookVM.LoadGroupAsync(groupId);

            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = DictionaryResource.OnClickToSelectAddressBookFile;
            dialog.Filter = DictionaryResource.CsvSelectionFilter;
            dialog.DefaultExt = "csv";
            dialog.ShowDialog();

            // A cancelled dialog leaves FileName empty, so no importer is created.
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            Util.Log(addressBookHandler, "GetGroupById");
            // Read only so the start message can show the group name; a null group sends a null
            // name.
            var group = await AddressBookVM.GetGroupById(groupId);

            // Checked again because the awaits above yield. Another import request could have set
            // the field meanwhile, and this stops a second importer from starting.
            if (contactImporter == null)
            {
                contactImporter = new ContactImporter(groupId, translationType, dialog.FileName);
                Util.FireAndForget(ImportContactsAsync);
            }

            async Task ImportContactsAsync()
            {
                try
                {
                    // The start message is sent before Import runs so the page can show progress,
                    // and the counts are read from the importer once Import returns.
                    Util.SendMessage(this, Definition.AppAddressBook_Import_Start, new ContactImportStartedMessageObj()
                    {
                        GroupName = group?.GroupName
                    });
                    await Util.TryCatchAwaitException(contactImporter.Import);
                    Util.SendMessage(this, Definition.AppAddressBook_Import_Complete, new ContactImportCompletedMessageObj()
                    {
                        SuccessCount = contactImporter.SuccessCount,
                        TotalCount = contactImporter.TotalContactCount,
                        FailedCount = contactImporter.FailedCount,
                        DuplicatedCount = contactImporter.DuplicatedCount,
                        ErrorMessage = contactImporter.ErrorMessage
                    });
                }
                finally
                {
                    // Cleared whatever happens, so a failed or cancelled import does not block the
                    // next one.
                    contactImporter = null;
                }
            }
        }

        /// <summary>
        /// Mirrors ImportContactsFromFile: the field guards against a second run, a dialog with an
        /// empty file name ends the call, and the work runs fire-and-forget.
        /// </summary>
        private async Task ExportContactsToFile(ContactTranslationType translationType, int? groupId)
        {
            if (contactExporter != null)
            {
                return;
            }

            await AddressBookVM.LoadGroupAsync(groupId);

            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Title = DictionaryResource.OnClickToSelectAddressBookFile;
            dialog.Filter = DictionaryResource.CsvSelectionFilter;
            dialog.ShowDialog();

            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            Util.Log(addressBookHandler, "LoadGroupAsync");
            // The group is loaded again after the dialog, just before the exporter is built.
            await AddressBookVM.LoadGroupAsync(groupId);

            // Same re-check as the import path, since the awaits above may have let another export
            // start.
            if (contactExporter == null)
            {
                contactExporter = new ContactExporter(MessageLauncher.ViewModelFactory.GetInstance(), groupId, translationType, dialog.FileName);
                Util.FireAndForget(ExportContactsAsync);
            }

            async Task ExportContactsAsync()
            {
                try
                {
                    // HasGroup is true only when a group id was given, so exporting with no group
                    // reports false.
                    Util.SendMessage(this, Definition.AppAddressBook_Export_Start, new ContactExportStartedMessageObj()
                    {
                        HasGroup = groupId.HasValue
                    });

                    await Util.TryCatchAwaitException(contactExporter.Export);

                    Util.SendMessage(this, Definition.AppAddressBook_Export_Complete, new ContactExportCompletedMessageObj()
                    {
                        SuccessCount = contactExporter.SuccessCount,
                        TotalCount = contactExporter.TotalContactCount,
                        FailedCount = contactExporter.FailedCount,
                        FailedNames = contactExporter.FailedContacts.Select(contact => Util.GetFullName(contact)).ToList(),
                        ErrorMessage = contactExporter.ErrorMessage
                    });

                    // Explorer opens on the file only when at least one contact was exported.
                    if (contactExporter.HasSuccess)
                    {
                        OpenExportedFolder(dialog.FileName);
                    }
                }
                finally
                {
                    // Reset in finally so a later export can start even if this one threw or was
                    // cancelled.
                    contactExporter = null;
                }
            }
        }
    }
}
