/*
 * Hosts the mail compose window, with a debounced draft auto-save and static factories that build
 * a MailSendVM, open the window and fill the message. Auto-save hangs off a one-minute
 * DispatcherTimer: each content edit marks the window as having unsaved changes and restarts the
 * timer, so a draft is saved about a minute after the last edit, and never while an earlier save
 * is still running. PauseAutoSave and ResumeAutoSave bracket work that must not overlap a save,
 * and StopAutoSave detaches everything. The async factories share one sequence: create the view
 * model and window, LoadAsync, fill the CirculationObject, copy it into the message with
 * UpdateMessageFromCirculation, then clear the modified flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.Utils;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Contacts;

namespace LanvaNo.Windows.Mail;

public partial class MailSendWindow : BaseWindow
{
	/// <summary>
	/// Runs on the UI dispatcher, so Tick and the handlers below run on the UI thread and need no
	/// locking between them.
	/// </summary>
	private readonly DispatcherTimer autoSaveTimer = new DispatcherTimer { Interval = new TimeSpan(0, 1, 0) };

	/// <summary>
	/// Starts as an already completed task, so the first tick can start a save at once without
	/// waiting on anything.
	/// </summary>
	private Task autoSaveTask = Task.CompletedTask;

	/// <summary>
	/// Set by StartAutoSave and cleared by StopAutoSave; PauseAutoSave and ResumeAutoSave only
	/// touch the timer and handler while it is set.
	/// </summary>
	private bool isAutoSaveStarted = false;

	/// <summary>
	/// While set, edits still mark the window as unsaved but do not re-arm the timer.
	/// </summary>
	private bool isAutoSavePaused = false;

	private readonly MailSendVM viewModel;

	private MailSendData initData;

	private Task<bool> saveDraftTask;

	private bool isClosed;

	private bool isCloseConfirming;

	private bool isInitialContentReady;

	private bool hasEditorBeenFocused;

	internal MailSendWindow bwSend;

	internal DevExpress.Xpf.Core.SimpleButton sbHelp;

	internal DevExpress.Xpf.Core.LoadingDecorator loadingDecorator;

	internal DockPanel DockPanel;

	internal DevExpress.Xpf.Core.DropDownButton sbSignature;

	internal DevExpress.Xpf.Core.SimpleButton sbNonSignature;

	internal DevExpress.Xpf.Core.SimpleButton sbMeeting;

	internal DevExpress.Xpf.Core.SimpleButton sbHighPriority;

	internal DevExpress.Xpf.Core.DropDownButton sbAddCard;

	internal DevExpress.Xpf.Core.SimpleButton sbCreateTonnage;

	internal DevExpress.Xpf.Core.SimpleButton sbCreateCargo;

	internal DevExpress.Xpf.Core.SimpleButton sbCreateTc;

	internal DevExpress.Xpf.Core.SimpleButton sbImportCard;

	internal DevExpress.Xpf.Core.SimpleButton sbImportVessel;

	internal DevExpress.Xpf.Core.SimpleButton sbRecommend;

	internal DevExpress.Xpf.Editors.ComboBoxEdit cbeFrom;

	internal DevExpress.Xpf.Core.SimpleButton sbFromOption;

	internal DevExpress.Xpf.Core.DropDownButton sbAddContactToTo;

	internal LanvaNo.Controls.Mail.MailAddressListEdit mleTo;

	internal DockPanel dpCc;

	internal DevExpress.Xpf.Core.DropDownButton sbAddContactToCC;

	internal LanvaNo.Controls.Mail.MailAddressListEdit mleCc;

	internal DockPanel dpBcc;

	internal DevExpress.Xpf.Core.DropDownButton sbAddContactToBCC;

	internal LanvaNo.Controls.Mail.MailAddressListEdit mleBcc;

	internal DevExpress.Xpf.Editors.TextEdit teSubject;

	internal DockPanel dpMeeting;

	internal LanvaNo.Controls.MessageUtcDateTimeEdit tdteMeetingDateStart;

	internal LanvaNo.Controls.MessageUtcDateTimeEdit tdteMeetingDateEnd;

	internal DevExpress.Xpf.Editors.TextEdit teMeetingLocation;

	internal Grid gbAttachment;

	internal DevExpress.Xpf.Core.SimpleButton sbAddAttachment;

	internal Border bAttachmentBorder;

	internal LanvaNo.Controls.Mail.MailAttachmentListControl malcAttachment;

	internal LanvaNo.Controls.ContentEditorControl mecEditorControl;

	internal DevExpress.Xpf.Core.WaitIndicator WaitIndicator;

	/// <summary>
	/// Set by content edits and by the circulation-message factory; only this class can change it.
	/// </summary>
	public bool HasUnsavedChanges { get; private set; }

	private void StartAutoSave()
	{
		// Subscribes with +=, so calling this twice without StopAutoSave in between would attach
		// each handler twice.
		autoSaveTimer.Tick += AutoSaveTimer_Tick;
		viewModel.ContentChanged += ViewModel_ContentChanged;
		isAutoSaveStarted = true;
	}

	private void ViewModel_ContentChanged(object sender, EventArgs e)
	{
		// The flag is set even while paused, so ResumeAutoSave can tell that edits happened during
		// the pause.
		HasUnsavedChanges = true;
		if (!isAutoSavePaused)
		{
			// Restarting on every edit keeps pushing the save back: edits at 0s and 40s give one
			// save near 100s, not two.
			RestartAutoSaveTimer();
		}
	}

	private void RestartAutoSaveTimer()
	{
		// Stop then Start resets the elapsed time, so the full one-minute interval counts from
		// now.
		autoSaveTimer.Stop();
		autoSaveTimer.Start();
	}

	private void AutoSaveTimer_Tick(object sender, EventArgs e)
	{
		DispatcherTimer dispatcherTimer = autoSaveTimer;
		// The timer is stopped first so it fires once per arming; it starts again only through
		// RestartAutoSaveTimer.
		dispatcherTimer.Stop();
		if (!HasUnsavedChanges)
		{
			return;
		}
		// Only starts a new save once the previous one has finished. While that save is still
		// running, the timer is re-armed instead, so the auto-save comes on the next interval
		// rather than overlapping the earlier one; a save that failed is tried again.
		if (!autoSaveTask.IsCompleted)
		{
			RestartAutoSaveTimer();
			return;
		}
		autoSaveTask = AutoSaveDraft();
	}

	private async Task AutoSaveDraft()
	{
		// Raised inside the async method, so the fault lands in autoSaveTask rather than in the
		// Tick handler.
		if (viewModel == null)
		{
			throw new InvalidOperationException(Properties.Resources.ViewModelNullOnOpen);
		}
		// Waits half a second on a pool thread before saving; the await returns to the UI context,
		// so SaveDraftMessage is called from the UI thread.
		await Task.Run(delegate
		{
			Thread.Sleep(500);
		});
		await viewModel.SaveDraftMessage();
	}

	private async Task PauseAutoSave()
	{
		if (isAutoSaveStarted)
		{
			// Setting the flag before unhooking the handler means any edit raised in between still
			// cannot re-arm the timer.
			isAutoSavePaused = true;
			autoSaveTimer.Stop();
			viewModel.ContentChanged -= ViewModel_ContentChanged;
			// Awaiting the running save lets callers rely on no auto-save being in flight once
			// this returns; a faulted save rethrows here.
			if (autoSaveTask != null)
			{
				await autoSaveTask;
			}
		}
	}

	/// <summary>
	/// Clears the pause flag and attaches the edit handler again that PauseAutoSave removed; it is
	/// removed first, so it stays attached once after StartAutoSave.
	/// </summary>
	private void ResumeAutoSave()
	{
		isAutoSavePaused = false;
		if (isAutoSaveStarted)
		{
			viewModel.ContentChanged -= ViewModel_ContentChanged;
			viewModel.ContentChanged += ViewModel_ContentChanged;
		}
		// Only restarts when edits are pending, so resuming an unchanged window schedules no save.
		if (isAutoSaveStarted && HasUnsavedChanges)
		{
			RestartAutoSaveTimer();
		}
	}

	private void StopAutoSave()
	{
		// Marking it paused as well means a later ResumeAutoSave restores nothing, because
		// isAutoSaveStarted is now false.
		isAutoSavePaused = true;
		isAutoSaveStarted = false;
		autoSaveTimer.Stop();
		// Removes both handlers, undoing the two subscriptions made by StartAutoSave.
		autoSaveTimer.Tick -= AutoSaveTimer_Tick;
		viewModel.ContentChanged -= ViewModel_ContentChanged;
	}

	public static MailSendWindow Load(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, Window owner)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, accountVM);
		// The synchronous factories pass null for subject, body and recipients when there is
		// nothing to prefill.
		return CreateWindow(viewModel, null, null, null, isCloseModalOnExitVisible: false).Load(viewModel, owner);
	}

	public static MailSendWindow Load(List<MailAccountVM> onlineAccountVMList, string subject, string htmlContent, Window owner)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, null);
		// The supplied HTML is wrapped in a single div before it reaches the editor, e.g. "Hi"
		// becomes "<div>Hi</div>".
		return CreateWindow(viewModel, subject, "<div>" + htmlContent + "</div>", null, isCloseModalOnExitVisible: false).Load(viewModel, owner);
	}

	public static MailSendWindow Load(List<MailAccountVM> onlineAccountVMList, string subject, MailAddress toAddress, string htmlContent, Window owner)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, null);
		return CreateWindow(viewModel, subject, "<div>" + htmlContent + "</div>", new List<MailAddress> { toAddress }, isCloseModalOnExitVisible: false).Load(viewModel, owner);
	}

	public static MailSendWindow LoadAsRecommend(List<MailAccountVM> onlineAccountVMList, Window owner)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, null);
		// The subject is prefilled from the Recommend resource string, and this variant shows the
		// close-modal-on-exit option.
		return CreateWindow(viewModel, Properties.Resources.Recommend, null, null, isCloseModalOnExitVisible: true).Load(viewModel, owner);
	}

	public static async Task<MailSendWindow> OpenAsync(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, Window owner, int? parentFolderId = null, List<Contact> contacts = null, ContactGroup contactGroup = null)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, accountVM);
		LoadingDecorator decorator = new LoadingDecorator();
		MailSendWindow window = CreateWindow(viewModel, null, null, null, isCloseModalOnExitVisible: true);
		await window.LoadAsync(viewModel, owner, null, null, null, null, isCircuationDraft: false, parentFolderId, null);
		// Reads accountVM.MailAccount, so this factory needs a non-null account even though
		// MailSendVM accepts one.
		await CirculationObjectService.PrepareCirculationObject(accountVM.MailAccount, viewModel.CirculationObject, isDraft: false, enableExchange: true);
		CirculationObject circulationObject = viewModel.CirculationObject;
		// A group takes precedence: its contained contacts are used, and the contacts argument
		// only counts when no group is given.
		circulationObject.CirculationContacts = contactGroup?.ContainedContacts ?? contacts;
		circulationObject.CirculationContactGroup = contactGroup;
		circulationObject.CirculationCards = null;
		circulationObject.CirculationDocuments = null;
		circulationObject.ReplyExpireDate = CirculationSettingManager.GetDefaultReplyExpireDate();
		await circulationObject.UpdateMessageFromCirculation(viewModel.MessageVM, accountVM.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
		// Cleared after the programmatic fill, so the content placed by the factory is not counted
		// as a user edit.
		viewModel.MessageVM.IsModified = false;
		// The decorator is a fresh local instance; the indicator is shown only when the window has
		// loaded and its splash screen is not up.
		if (window.IsLoaded && !decorator.IsSplashScreenShown)
		{
			decorator.ShowLoadingIndicator();
		}
		return window;
	}

	public static async Task<MailSendWindow> LoadAsCirculation(List<MailAccountVM> onlineAccountVMList, List<ICardItem> cardItems, Window owner, int? parentFolderId = null)
	{
		// Works on a copy of the list, and its first entry becomes the owning account, so the list
		// must not be empty.
		List<MailAccountVM> loadedOnlineAccountVMList = new List<MailAccountVM>(onlineAccountVMList);
		MailAccountVM ownerAccountVM = loadedOnlineAccountVMList[0];
		MailSendVM mailSendVM = new MailSendVM(loadedOnlineAccountVMList, ownerAccountVM);
		LoadingDecorator decorator = new LoadingDecorator();
		MailSendWindow result = CreateWindow(mailSendVM, null, null, null, isCloseModalOnExitVisible: true);
		await result.LoadAsync(mailSendVM, owner, null, null, null, null, isCircuationDraft: true, parentFolderId, null);
		await CirculationObjectService.PrepareCirculationObject(ownerAccountVM.MailAccount, mailSendVM.CirculationObject, isDraft: true, enableExchange: true);
		// One new Guid serves as the message id, communication id and communication group id,
		// starting a new circulation thread.
		Guid circulationMessageId = Guid.NewGuid();
		mailSendVM.CirculationObject.CirculationMessage.CirculationMessageId = circulationMessageId;
		mailSendVM.CirculationObject.CirculationMessage.CommunicationId = circulationMessageId;
		mailSendVM.CirculationObject.CirculationMessage.CommunicationGroupId = circulationMessageId;
		ICardItem item = cardItems.FirstOrDefault();
		// The project is copied only for exactly one card that sits under neither Containers nor
		// Shipments; with several cards none is set.
		if (cardItems.Count == 1 && (item == null || (!item.IsParent(CardType.Containers) && !item.IsParent(CardType.Shipments))))
		{
			mailSendVM.CirculationObject.CirculationMessage.ProjectInfo = item.Project;
		}
		mailSendVM.CirculationObject.CirculationDocuments = null;
		mailSendVM.CirculationObject.CirculationCards = cardItems;
		// The new circulation starts with an empty flag and the default reply expiry from the
		// settings manager.
		mailSendVM.CirculationObject.MessageFlag = MessageFlag.EMPTY;
		mailSendVM.CirculationObject.ReplyExpireDate = CirculationSettingManager.GetDefaultReplyExpireDate();
		await mailSendVM.CirculationObject.UpdateMessageFromCirculation(mailSendVM.MessageVM, ownerAccountVM.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
		// This factory resets the view model's IsModified, while the others reset it on MessageVM.
		mailSendVM.IsModified = false;
		if (result.IsLoaded && !decorator.IsSplashScreenShown)
		{
			decorator.ShowLoadingIndicator();
		}
		return result;
	}

	public static async Task<MailSendWindow> LoadAsCirculation(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, Window owner, CirculationMessage message, int? parentFolderId = null, bool resending = false)
	{
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, accountVM);
		LoadingDecorator decorator = new LoadingDecorator();
		MailSendWindow window = CreateWindow(viewModel, null, null, null, isCloseModalOnExitVisible: true);
		// A resent message does not open as a circulation draft; a normal reopen does, and is
		// loaded with the DRAFT subject rather than SEND.
		await window.LoadAsync(viewModel, owner, null, null, null, null, isCircuationDraft: !resending, parentFolderId, null);
		await viewModel.CirculationObject.LoadFromMessage(message, accountVM.MailAccount, resending ? CirculationSubject.SEND : CirculationSubject.DRAFT, deepCopyFiles: true, isDraftRejectRemarkNeeded: false, clearCirculationBoxids: true, resending, viewModel.CirculationObject.CirculationMeetingVM.AsCirculationMeeting());
		await viewModel.CirculationObject.UpdateMessageFromCirculation(viewModel.MessageVM, accountVM.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
		// Only a resend starts with unsaved changes; the flag comes before IsModified is cleared.
		window.HasUnsavedChanges = resending;
		viewModel.IsModified = false;
		if (window.IsLoaded && !decorator.IsSplashScreenShown)
		{
			decorator.ShowLoadingIndicator();
		}
		return window;
	}

	public static async Task<MailSendWindow> MakeCirculationSendWindowModelAsync(object windowImpl, CirculationDraftMessageVM circulationDraftMessageVM, Window owner)
	{
		List<MailAccountVM> onlineAccountVMList = OnlineAccounts();
		// Fills a missing account with the first online account whose UserId equals the draft
		// owner; with no match it stays null.
		circulationDraftMessageVM.MailAccountVM ??= onlineAccountVMList.FirstOrDefault(a => a.UserId == circulationDraftMessageVM.OwnerUserId);
		MailSendVM viewModel = new MailSendVM(onlineAccountVMList, circulationDraftMessageVM.MailAccountVM);
		LoadingDecorator decorator = new LoadingDecorator();
		MailSendWindow window = CreateWindow(viewModel, null, null, null, isCloseModalOnExitVisible: true);
		await window.LoadAsync(viewModel, owner, null, null, null, null, isCircuationDraft: true, null, null);
		// The sender reloads from the stored circulation message with clearCirculationBoxids
		// false; a recipient reloads from the sender's body file with isResend true.
		if (circulationDraftMessageVM.MessageVM.IsSender)
		{
			await viewModel.CirculationObject.LoadFromMessage(circulationDraftMessageVM.CirculationMessage, circulationDraftMessageVM.MailAccountVM.MailAccount, circulationDraftMessageVM.CirculationMessage.CirculationSubject.AsCirculationSubject(), deepCopyFiles: true, isDraftRejectRemarkNeeded: false, clearCirculationBoxids: false, isResend: false, null);
		}
		else
		{
			string sourceCirculationMessageFilePath = await MailService.GetBodyFilePath(circulationDraftMessageVM.SenderMessageVM, circulationDraftMessageVM.MailAccountVM.MailAccount);
			await viewModel.CirculationObject.LoadFromMessageFile(sourceCirculationMessageFilePath, circulationDraftMessageVM.MailAccountVM.MailAccount, deepCopyFiles: true, isDraftRejectRemarkNeeded: false, isResend: true, null, circulationDraftMessageVM.CirculationMessage.CirculationSubject.AsCirculationSubject());
		}
		await viewModel.CirculationObject.UpdateMessageFromCirculation(viewModel.MessageVM, circulationDraftMessageVM.MailAccountVM.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
		viewModel.MessageVM.IsModified = false;
		if (window.IsLoaded && !decorator.IsSplashScreenShown)
		{
			decorator.ShowLoadingIndicator();
		}
		return window;
	}

	public static async Task<MailSendWindow> MakeMailSendWindowModelAsync(object windowImpl, MailMessageVM messageVM, Window owner)
	{
		List<MailAccountVM> onlineAccountVMList = OnlineAccounts();
		// Copies the online-account list before handing it to the view model.
		List<MailAccountVM> loadedOnlineAccountVMList = new List<MailAccountVM>(onlineAccountVMList);
		MailSendVM viewModel = new MailSendVM(loadedOnlineAccountVMList, messageVM.AccountVM);
		LoadingDecorator decorator = new LoadingDecorator();
		MailSendWindow window = CreateWindow(viewModel, null, null, null, isCloseModalOnExitVisible: true);
		await window.LoadAsync(viewModel, owner, null, null, null, null, isCircuationDraft: false, null, null);
		CirculationObject circulationObject = viewModel.CirculationObject;
		// Unlike the circulation factories, the circulation object is filled straight from the
		// mail message view model.
		await circulationObject.LoadFromMessageVM(messageVM);
		// Reads the account from messageVM.MailAccountVM, while the view model was built with
		// messageVM.AccountVM.
		await viewModel.CirculationObject.UpdateMessageFromCirculation(viewModel.MessageVM, messageVM.MailAccountVM.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
		viewModel.MessageVM.IsModified = false;
		if (window.IsLoaded && !decorator.IsSplashScreenShown)
		{
			decorator.ShowLoadingIndicator();
		}
		return window;
	}
}
