/*
 * Shows mail messages, or the messages of a circulation member, in an embedded web view by loading
 * a local HTML page, then pushes later changes to that page as named commands. Every load path
 * calls ClearState first, which clears the previous RefreshData, so only the data object from the
 * latest load is subscribed. Its property, card item and thread list events are forwarded by the
 * handlers through InvokeCommand. The web view may navigate only to the start page, the error page
 * and inline data URLs; other navigations and every new-window request are cancelled and, for
 * http, https or mailto, handed to the system shell.
 */
using DevExpress.Xpf.Core;
using Ical.Net;
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.External.System;
using Jaldevo.App.Info;
using Jaldevo.App.Logging;
using Jaldevo.App.Repositories;
using Jaldevo.Circulation.Messages;
using Jaldevo.Circulation.Model;
using Jaldevo.Core;
using Jaldevo.Core.Data;
using Jaldevo.Core.External.System;
using Jaldevo.Core.IO;
using LanvaNo.Controls.Mail.Import;
using LanvaNo.External.IO;
using LanvaNo.External.System.IO;
using LanvaNo.Model;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.Windows;
using nsoftware.IPWorks;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
namespace LanvaNo.Controls.Mail;

public partial class MailMessageBrowserControl : MailMessageBrowserControlProxyBase
{
	public event EventHandler PopupMenuCloseRequested;

	public event EventHandler PrintDialogClosed;

	protected override string RootFolderPath => MailMessageBrowserDataSettings.MailMessageHtmlRootFolderPath;

	public double ZoomFactor => webView.ZoomFactor;

	/// <summary>
	/// Subscriptions go straight to webView's own event rather than being stored here, so handlers
	/// receive whatever sender webView raises the event with.
	/// </summary>
	public event EventHandler ZoomFactorChanged
	{
		add
		{
			webView.ZoomFactorChanged += value;
		}
		remove
		{
			webView.ZoomFactorChanged -= value;
		}
	}

	private string BuildPageUrl()
	{
		string path = Path.Combine(AppInfoSoftware.MailMessageFolderPath, MailMessageBrowserDataSettings.HtmlFileName);
		return Uri.EscapeUriString("file://" + path);
	}

	private Dictionary<string, string> GetUrlParams()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// Only the exact locale "ko" gets the Korean strings; every other value, including null,
		// falls back to English.
		dictionary["languageUrl"] = ((LocalizationRepository.GetLocale() == "ko") ? "mailMessage/lang-ko.json" : "mailMessage/lang-en.json");
		return dictionary;
	}

	public void SetZoomFactor(double factor)
	{
		webView.ZoomFactor = factor;
	}

	public void OpenDevToolsWindow()
	{
		webView.OpenDevToolsWindow();
	}

	public void Refresh(MessageBaseVM messageVM, bool enableThreadView, RefreshDataMenuMode menuMode)
	{
		MessageRefreshData data = RefreshData.FromMessageVM(messageVM, enableThreadView, menuMode);
		Refresh(data);
	}

	public void Refresh(CirculationMemberVM memberVM)
	{
		// A member with no messages shows the logo page instead of an empty message view.
		if (memberVM.Messages.Any())
		{
			Refresh(RefreshData.FromCirculationMemberVM(memberVM));
		}
		else
		{
			ShowLogoPage();
		}
	}

	public void Print(MessageBaseVM messageVM)
	{
		// Printing always uses thread view and the Print menu mode, and the data is marked as a
		// print view before the page load starts.
		MessageRefreshData data = RefreshData.FromMessageVM(messageVM, enableThreadView: true, RefreshDataMenuMode.Print);
		data.IsPrintView = true;
		Refresh(data);
	}

	private void Refresh(RefreshData data)
	{
		// ClearState must run before currentData is replaced, because it calls Clear on the old
		// data object.
		ClearState();
		currentData = data;
		// Subscriptions are made before the page load starts, so changes raised while the page
		// loads are already forwarded.
		data.MessagePropertyChanged += Data_MessagePropertyChanged;
		data.CardItemChanged += Data_MessageCardItemChanged;
		data.ThreadMessageListChanged += Data_ThreadMessageCollectionChanged;
		webView.LoadUrl(BuildPageUrl(), GetUrlParams());
	}

	public void ShowLogoPage()
	{
		ClearState();
		webView.LoadUrl(MailMessageBrowserDataSettings.PageStartUrl);
	}

	public void ShowErrorPage(string message, Action reloadAction)
	{
		ClearState();
		errorMessage = message;
		reloadFromError = reloadAction;
		webView.LoadUrl(MailMessageBrowserDataSettings.ErrorPageStartUrl);
	}

	private void ClearState()
	{
		// Resets all three pieces of page state, so a reload action from an earlier error page
		// does not survive a later load or release.
		RefreshData refreshData = currentData;
		if (refreshData != null)
		{
			refreshData.Clear();
		}
		currentData = null;
		errorMessage = null;
		reloadFromError = null;
	}

	public void RefreshBody(MessageBaseVM messageVM)
	{
		RefreshData refreshData = currentData;
		// Does nothing when no message data is loaded, for example after ShowLogoPage or
		// ShowErrorPage.
		if (refreshData != null)
		{
			string refreshBody = GetRefreshBody(refreshData, messageVM);
			InvokeCommand("Refresh", refreshBody);
		}
	}

	public void CloseImageDialog()
	{
		InvokeCommand("CloseImageDialog", null);
	}

	protected override void InitWebViewEvent()
	{
		base.InitWebViewEvent();
		webView.NewWindowRequested += BrowserControl_NewWindowRequested;
		webView.NavigationStarting += BrowserControl_NavigationStarting;
		// The zoom saved in application settings is reapplied each time the web view events are
		// initialised.
		webView.ZoomFactor = ApplicationSettings.GetMailMessageBrowserZoomFactor(ApplicationSettings.Root);
	}

	protected override void ReleaseWebViewEvent()
	{
		base.ReleaseWebViewEvent();
		ClearState();
		webView.NewWindowRequested -= BrowserControl_NewWindowRequested;
		webView.NavigationStarting -= BrowserControl_NavigationStarting;
	}

	private void BrowserControl_NavigationStarting(object sender, NavigationStartingEventArgs e)
	{
		// A navigation with no Uri is left to proceed.
		if (e.Uri == null)
		{
			return;
		}
		List<string> list = new List<string>
		{
			MailMessageBrowserDataSettings.PageStartUrl,
			MailMessageBrowserDataSettings.ErrorPageStartUrl,
			"data:text/html"
		};
		foreach (string item in list)
		{
			// This is a prefix match, so the start page URL followed by a query or fragment is
			// still allowed.
			if (e.Uri.AbsoluteUri.StartsWith(item))
			{
				return;
			}
		}
		// The web view never loads any other URL itself; the link is offered to the system shell
		// instead.
		e.Cancel = true;
		OpenExternalLink(e.Uri);
	}

	private void BrowserControl_NewWindowRequested(object sender, NewWindowRequestedEventArgs e)
	{
		e.Cancel = true;
		OpenExternalLink(e.Uri);
	}

	private static void OpenExternalLink(Uri uri)
	{
		// Relative or null URIs are dropped silently.
		if (uri == null || !uri.IsAbsoluteUri)
		{
			return;
		}
		string scheme = uri.Scheme;
		// Schemes such as file or javascript fall through here and are ignored.
		if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeMailto)
		{
			Process.Start(uri.AbsoluteUri);
		}
	}

	private void Data_MessagePropertyChanged(MessageBaseVM messageVM, PropertyChangedEventArgs e)
	{
		// "Flags" and any name found in flagProperties send a flag update to the page.
		if (e.PropertyName == "Flags" || flagProperties.Contains(e.PropertyName))
		{
			MessageMemoResponseObj message = new MessageMemoResponseObj
			{
				MessageId = GetMessageId(messageVM),
				Flags = GetMessageFlags(messageVM)
			};
			InvokeCommand("UpdateMessageFlags", message);
		}
		else if (e.PropertyName == "FromInfo")
		{
			MessageFromUpdateResponseObj fromMessage = new MessageFromUpdateResponseObj
			{
				MessageId = GetMessageId(messageVM),
				From = GetMessageFrom(messageVM)
			};
			InvokeCommand("UpdateMessageFrom", fromMessage);
		}
	}

	private void Data_MessageCardItemChanged(MessageBaseVM messageVM, NotifyCollectionChangedEventArgs e)
	{
		// Add and Replace send the converted card items, while Remove sends only the count of
		// removed items; Move and Reset send nothing to the page.
		if (e.Action == NotifyCollectionChangedAction.Add)
		{
			InvokeCommand("UpdateCardItems", new MessageCardItemsUpdateResponseObj
			{
				MessageId = GetMessageId(messageVM),
				UpdateType = "body",
				ReasonCode = GetCardItemChangedCode(e),
				Items = (from x in e.NewItems.OfType<ICardItem>()
					select GetCardItemResponseObj(x)).ToList()
			});
		}
		else if (e.Action == NotifyCollectionChangedAction.Remove)
		{
			InvokeCommand("UpdateCardItems", new MessageCardItemsUpdateResponseObj
			{
				MessageId = GetMessageId(messageVM),
				UpdateType = "thread",
				ReasonCode = GetCardItemRemovedCode(e),
				RemovedCount = e.OldItems.Count
			});
		}
		else if (e.Action == NotifyCollectionChangedAction.Replace)
		{
			InvokeCommand("UpdateCardItems", new MessageCardItemsUpdateResponseObj
			{
				MessageId = GetMessageId(messageVM),
				UpdateType = "replace",
				ReasonCode = GetCardItemChangedCode(e),
				Items = (from x in e.NewItems.OfType<ICardItem>()
					select GetCardItemResponseObj(x)).ToList()
			});
		}
	}
}
