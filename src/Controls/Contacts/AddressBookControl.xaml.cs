/*
 * Hosts the address-book web page inside a WPF control and serves the page's API calls. PageUrl
 * builds the page address from the SelectionMode, AllowSelectGroup and ReadOnly properties.
 * HandleRequest sends a fixed set of method names to this control and passes every other name on
 * to addressBookHandler. OnAttached and OnDetached tie ContactManager events to PostWebMessage, so
 * contact changes reach the page as messages. File import and export each allow one running job at
 * a time, tracked in the contactImporter and contactExporter fields, which are set when a job
 * starts and cleared when it ends. User actions that leave the page reach the host through the
 * public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App.Web;
using LanvaNo.Helpers;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.Apps.Contacts;

namespace LanvaNo.Controls.Contacts
{
	public partial class AddressBookControl : MessageAppControl
	{
		#region [ Constants and Variables ]
		/// <summary>
		/// Payload of the "RefreshContactDataGrid" message; Scope is "Contact" for single add,
		/// update or delete events and "All" for any other change.
		/// </summary>
		private class ContactRefreshMessageObj
		{
			public string Scope { get; set; }
			/// <summary>
			/// Set only after new contacts are saved, to the last contact in that batch; null
			/// otherwise.
			/// </summary>
			public int? ContactId { get; set; }
		}

		private class ContactImportStartedMessageObj
		{
			public string GroupName { get; set; }
		}

		/// <summary>
		/// Counts and error text are copied from the importer after its Import task ends.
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
			/// <summary>
			/// True when the export was limited to one group.
			/// </summary>
			public bool HasGroup { get; set; }
		}

		private class ContactExportCompletedMessageObj
		{
			public int SuccessCount { get; set; }
			public int TotalCount { get; set; }
			public int FailedCount { get; set; }
			/// <summary>
			/// Display names of the contacts the exporter reported in FailedContacts.
			/// </summary>
			public List<string> FailedNames { get; set; }
			public string ErrorMessage { get; set; }
		}

		/// <summary>
		/// Defaults to false; when true the page opens in select mode and the host hears back
		/// through ContactsSelected, GroupSelected or SelectionCanceled.
		/// </summary>
		static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(bool), typeof(AddressBookControl), new PropertyMetadata(false));

		/// <summary>
		/// Defaults to true, and is read only while SelectionMode is on.
		/// </summary>
		static readonly DependencyProperty AllowSelectGroupProperty = DependencyProperty.Register("AllowSelectGroup", typeof(bool), typeof(AddressBookControl), new PropertyMetadata(true));

		static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly", typeof(bool), typeof(AddressBookControl), new PropertyMetadata(false));
		#endregion

		#region [ Properties ]
		public bool SelectionMode
		{
			get => (bool)GetValue(SelectionModeProperty);
			set => SetValue(SelectionModeProperty, value);
		}

		public bool ReadOnly
		{
			get => (bool)GetValue(ReadOnlyProperty);
			set => SetValue(ReadOnlyProperty, value);
		}

		public bool AllowSelectGroup
		{
			get => (bool)GetValue(AllowSelectGroupProperty);
			set => SetValue(AllowSelectGroupProperty, value);
		}

		private AddressBookVM AddressBookVM => ViewModelLocator.Current.AddressBookVM;

		/// <summary>
		/// Recomputed on each read, so theme and property values are taken at that moment.
		/// </summary>
		protected override string PageUrl => BuildPageUrl();
		#endregion

		#region [ Events ]
		public event Action<List<Contact>> SendEmailWithContactsClicked;

		public event Action<ContactGroup, List<Contact>> SendEmailWithGroupClicked;

		public event Action<List<Contact>> NewCirculationWithContactsClicked;

		public event Action<ContactGroup, List<Contact>> NewCirculationWithGroupClicked;

		public event Action<List<Contact>> ContactsSelected;

		public event Action<ContactGroup> GroupSelected;

		public event Action SelectionCanceled;
		#endregion

		#region [ Methods ]
		private string BuildPageUrl()
		{
			string url = WebPageHelper.BuildUrl(AppPaths.WebRoot, "contacts/address-book.html", Language, GetUrlParams());
			return WebPageHelper.ToAppUrl("app", url);
		}

		/// <summary>
		/// Example: dark theme, SelectionMode true and AllowSelectGroup false give theme=dark,
		/// mode=select, allowGroup=false. allowGroup is sent only in select mode and only when it
		/// is false, and readonly is added only when ReadOnly is true.
		/// </summary>
		private Dictionary<string, string> GetUrlParams()
		{
			var urlParams = new Dictionary<string, string>();
			urlParams.Add("theme", ThemeHelper.IsDark(AppSettings.Current.Theme) ? "dark" : "light");
			if (SelectionMode)
			{
				urlParams.Add("mode", "select");
				if (!AllowSelectGroup)
				{
					urlParams.Add("allowGroup", "false");
				}
			}
			if (ReadOnly)
			{
				urlParams.Add("readonly", "true");
			}
			return urlParams;
		}

		private static void OpenExportedFolder(string path)
		{
			// The /select switch makes Explorer open the containing folder with the exported file
			// highlighted; quotes keep paths with spaces as one argument.
			var argument = string.Format("/select, \"{0}\"", path);
			ProcessHelper.Start("explorer.exe", argument, false);
		}
		#endregion

		#region [ Construction ]
		protected override void OnAttached()
		{
			base.OnAttached();
			// Subscribed on attach and removed on detach, so a detached control stops posting to
			// its page.
			ContactManager.Instance.ContactChanged += ContactManager_ContactChanged;
			ContactManager.Instance.ContactLoadingStatusChanged += ContactManager_ContactLoadingStatusChanged;
		}

		protected override void OnDetached()
		{
			base.OnDetached();
			ContactManager.Instance.ContactLoadingStatusChanged -= ContactManager_ContactLoadingStatusChanged;
			ContactManager.Instance.ContactChanged -= ContactManager_ContactChanged;
		}

		private void ContactManager_ContactLoadingStatusChanged(object sender, LoadingStatus status)
		{
			// Sends the whole address book again on every loading status change, marshalled to the
			// UI thread for posting.
			var message = addressBookHandler.GetAddressBook();
			UIThread.Invoke(() => PostWebMessage("AddressBookChanged", message));
		}

		private void ContactManager_ContactChanged(object sender, ContactChangedEventArgs e)
		{
			// Single-contact events refresh the one contact; any other ContactChangedEventArgs
			// subtype asks the page to reload everything.
			bool isContactScope = e is ContactAddedEventArgs || e is ContactUpdatedEventArgs || e is ContactDeletedEventArgs;
			string scope = isContactScope ? "Contact" : "All";

			int? focusContactId = null;
			var saved = e as ContactsSavedEventArgs;
			// Example: saving three new contacts with ids 5, 6 and 7 gives ContactId 7, the last
			// element of the list.
			if (saved != null && saved.IsNew && saved.Contacts.Count > 0)
			{
				focusContactId = saved.Contacts[saved.Contacts.Count - 1].Id;
			}

			UIThread.Invoke(() => PostWebMessage("RefreshContactDataGrid", new ContactRefreshMessageObj
			{
				Scope = scope,
				ContactId = focusContactId,
			}));
		}
		#endregion

		#region [ Web API ]
		public override Task<ApiResult> HandleRequest(ApiParams param)
		{
			// Names this control knows run on the UI thread at Normal priority; a null lookup
			// result sends the request to addressBookHandler unchanged.
			var controlMethod = FindControlMethod(param.Query["method"]);
			if (controlMethod == null)
			{
				return addressBookHandler.HandleRequest(param);
			}
			return UIThread.Invoke(() => controlMethod(param), DispatcherPriority.Normal);
		}

		private Func<ApiParams, Task<ApiResult>> FindControlMethod(string apiMethod)
		{
			switch (apiMethod)
			{
				case "CancelImport":
					return a => Task.FromResult(CancelImport());
				case "CancelExport":
					return a => Task.FromResult(CancelExport());
				case "CancelSelection":
					return param => Task.FromResult(CancelSelection(param));
				case "OpenHelp":
					return param => Task.FromResult(OpenHelp(param));
				case "EditContact":
					return WithProcessing(apiMethod, param => Task.FromResult(EditContact(param)));
				case "SendEmail":
					return WithProcessing(apiMethod, SendEmail);
				case "Circulation":
					return WithProcessing(apiMethod, Circulation);
				case "ImportContacts":
					return WithProcessing(apiMethod, ImportContacts);
				case "GetMailAccounts":
					return WithProcessing(apiMethod, param => Task.FromResult(GetMailAccounts(param)));
				case "ImportFromAccount":
					return WithProcessing(apiMethod, ImportFromAccount);
				case "ExportContacts":
					return WithProcessing(apiMethod, ExportContacts);
				case "SubmitContacts":
					return WithProcessing(apiMethod, SubmitContacts);
				case "SubmitGroup":
					return WithProcessing(apiMethod, SubmitGroup);
				default:
					return null;
			}
		}

		private Func<ApiParams, Task<ApiResult>> WithProcessing(string apiMethod, Func<ApiParams, Task<ApiResult>> method)
		{
			// The notice is sent each time the returned delegate runs, not when it is built.
			return param =>
			{
				addressBookHandler.NotifyProcessing(apiMethod);
				return method.Invoke(param);
			};
		}

		private ApiResult EditContact(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ContactEditRequestObj>(param.Body);
			UIThread.Invoke(() =>
			{
				// A request with no ContactId opens the window with id 0.
				int? contactId = body.ContactId;
				ContactEditWindow.Open(contactId.GetValueOrDefault(), body.GroupId, this.GetMainWindow());
			});
			return ApiResult.Success();
		}

		private async Task<ApiResult> SendEmail(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ContactIdsRequestObj>(param.Body);
			// Targets are resolved before the UI thread is used; a resolved group takes priority
			// over the loose contact list, so only one of the two events fires.
			var targets = await AddressBookVM.GetContactTargets(body.ContactIds, body.GroupId);
			UIThread.Invoke(() =>
			{
				if (targets.ContactGroup != null)
				{
					SendEmailWithGroupClicked?.Invoke(targets.ContactGroup, targets.Contacts);
					return;
				}
				SendEmailWithContactsClicked?.Invoke(targets.Contacts);
			});
			return ApiResult.Success();
		}

		private async Task<ApiResult> Circulation(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ContactIdsRequestObj>(param.Body);
			var targets = await AddressBookVM.GetContactTargets(body.ContactIds, body.GroupId);
			UIThread.Invoke(() =>
			{
				if (targets.ContactGroup != null)
				{
					NewCirculationWithGroupClicked?.Invoke(targets.ContactGroup, targets.Contacts);
					return;
				}
				NewCirculationWithContactsClicked?.Invoke(targets.Contacts);
			});
			return ApiResult.Success();
		}

		private async Task<ApiResult> SubmitContacts(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ContactIdsRequestObj>(param.Body);
			var targets = await AddressBookVM.GetContactTargets(body.ContactIds, body.GroupId);
			UIThread.Invoke(() => ContactsSelected?.Invoke(targets.Contacts));
			return ApiResult.Success();
		}

		private async Task<ApiResult> SubmitGroup(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ContactIdsRequestObj>(param.Body);
			// Requires GroupId in the body; a request without it fails when .Value is read.
			var group = await AddressBookVM.GetGroup(body.GroupId.Value);
			UIThread.Invoke(() => GroupSelected?.Invoke(group));
			return ApiResult.Success();
		}

		private ApiResult CancelSelection(ApiParams param)
		{
			UIThread.Invoke(() => SelectionCanceled?.Invoke());
			return ApiResult.Success();
		}

		private async Task<ApiResult> ImportContacts(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ImportExportRequestObj>(param.Body);
			// TranslationType must match an enum member name exactly, or Enum.Parse throws before
			// any dialog opens.
			var translationType = (ContactTranslationType)Enum.Parse(typeof(ContactTranslationType), body.TranslationType);
			await ImportContactsFromFile(translationType, body.GroupId);
			return ApiResult.Success();
		}

		private ApiResult CancelImport()
		{
			// Null-conditional because no import may be running; canceling when idle still returns
			// success.
			contactImporter?.Cancel();
			return ApiResult.Success();
		}

		private async Task<ApiResult> ExportContacts(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ImportExportRequestObj>(param.Body);
			var translationType = (ContactTranslationType)Enum.Parse(typeof(ContactTranslationType), body.TranslationType);
			await ExportContactsToFile(translationType, body.GroupId);
			return ApiResult.Success();
		}

		private ApiResult CancelExport()
		{
			contactExporter?.Cancel();
			return ApiResult.Success();
		}

		private async Task<ApiResult> ImportFromAccount(ApiParams param)
		{
			var body = JsonUtils.Deserialize<ImportExportRequestObj>(param.Body);
			// Contacts are loaded first, then the matching account is looked up by address; if
			// none matches, no window opens and the call still reports success.
			await AddressBookVM.EnsureContactsLoaded(body.GroupId);
			UIThread.Invoke(() =>
			{
				List<MailAccountVM> accounts = this.GetMainWindow().MailAccounts;
				var account = accounts.FirstOrDefault(vm => vm.Account.Address == body.AccountAddress);
				if (account == null)
				{
					return;
				}
				new ImportFromAccountWindow(account, body.GroupId, new WindowOwner(this.GetMainWindow(), WindowStartupLocation.CenterOwner)).ShowDialog();
			});
			return ApiResult.Success();
		}

		private ApiResult OpenHelp(ApiParams param)
		{
			UIThread.Invoke(() => WebBrowserHelper.Open(HelpLinks.AddressBook));
			return ApiResult.Success();
		}

		private async Task ImportContactsFromFile(ContactTranslationType translationType, int? groupId)
		{
			// Early exit keeps at most one import at a time.
			if (contactImporter != null)
			{
				return;
			}
			await AddressBookVM.EnsureContactsLoaded(groupId);

			var dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.Title = "Import Contacts";
			dialog.DefaultExt = "csv";
			dialog.Filter = "comma-separated values (*.csv)|*.csv";
			dialog.ShowDialog();
			// A canceled dialog leaves FileName empty, so the method ends before any state
			// changes.
			if (string.IsNullOrEmpty(dialog.FileName))
			{
				return;
			}

			addressBookHandler.NotifyProcessing("ImportContacts");
			var group = await AddressBookVM.GetGroup(groupId);
			// Checked again because the awaits above give another request time to start an import.
			if (contactImporter != null)
			{
				return;
			}
			contactImporter = new ContactImporter(groupId, translationType, dialog.FileName);
			// Runs without being awaited, so the API call returns at once; the page learns the
			// outcome from the ContactImportCompleted message.
			TaskHelper.RunAndForget(async () =>
			{
				try
				{
					PostWebMessage("ContactImportStarted", new ContactImportStartedMessageObj
					{
						GroupName = group != null ? group.Name : null,
					});
					await Task.Run(new Func<Task>(contactImporter.Import));

					PostWebMessage("ContactImportCompleted", new ContactImportCompletedMessageObj
					{
						SuccessCount = contactImporter.SuccessCount,
						TotalCount = contactImporter.TotalCount,
						FailedCount = contactImporter.FailedCount,
						DuplicatedCount = contactImporter.DuplicatedCount,
						ErrorMessage = contactImporter.ErrorMessage,
					});
				}
				finally
				{
					// Cleared in finally so a new import can start even when Import throws.
					contactImporter = null;
				}
			});
		}

		private async Task ExportContactsToFile(ContactTranslationType translationType, int? groupId)
		{
			// Same single-job guard as import, using contactExporter.
			if (contactExporter != null)
			{
				return;
			}
			await AddressBookVM.EnsureContactsLoaded(groupId);

			var dialog = new System.Windows.Forms.SaveFileDialog();
			dialog.DefaultExt = "csv";
			dialog.Filter = "comma-separated values (*.csv)|*.csv";
			dialog.ShowDialog();
			if (string.IsNullOrEmpty(dialog.FileName))
			{
				return;
			}

			addressBookHandler.NotifyProcessing("ExportContacts");
			await AddressBookVM.EnsureContactsLoaded(groupId);
			// Rechecked after the awaits for the same reason as the import path.
			if (contactExporter != null)
			{
				return;
			}
			contactExporter = new ContactExporter(groupId, translationType, dialog.FileName);
			TaskHelper.RunAndForget(async () =>
			{
				try
				{
					PostWebMessage("ContactExportStarted", new ContactExportStartedMessageObj
					{
						HasGroup = groupId.HasValue,
					});
					await Task.Run(new Func<Task>(contactExporter.Export));

					PostWebMessage("ContactExportCompleted", new ContactExportCompletedMessageObj
					{
						SuccessCount = contactExporter.SuccessCount,
						TotalCount = contactExporter.TotalCount,
						FailedCount = contactExporter.FailedCount,
						FailedNames = contactExporter.FailedContacts.Select(contact => contact.DisplayName).ToList(),
						ErrorMessage = contactExporter.ErrorMessage,
					});

					// The folder is opened only when the exporter reports it completed, not after
					// a cancel or failure.
					if (contactExporter.IsCompleted)
					{
						OpenExportedFolder(dialog.FileName);
					}
				}
				finally
				{
					// Cleared in finally so later exports are not blocked after an error.
					contactExporter = null;
				}
			});
		}
		#endregion
	}
}
