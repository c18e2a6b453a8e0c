/*
 * Hosts an HTML editor page inside a WebView2 control and links it to the WPF side. Initialize
 * must run first: it sets up the core browser once, loads the local editor page with query
 * parameters, polls until the page reports ready, sends the font list, then subscribes to web
 * messages and marks the instance initialized. Each public editing method calls a named page
 * function through ExecuteFunctionAsync and decodes its JSON result. Incoming page messages update
 * the popup flags, raise ContentChanged, trigger highlighting or copy text, and Dispose
 * unsubscribes from them.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using LanvaNo.Types.Project;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace LanvaNo.Controls
{
	public partial class EditContent : IDisposable
	{
		public event EventHandler ContentChanged;
		private ContentEditorControl control;
		private WebView2 webBrowser;
		/// <summary>
		/// Guards the one-time core setup, so a later Initialize call on the same instance reuses
		/// the browser without adding the context menu handler again.
		/// </summary>
		private bool webBrowserInitialized;
		public bool IsInitialized { get; private set; }
		public bool IsMentionHintOpen { get; private set; }
		public bool IsFontDialogOpen { get; private set; }
		/// <summary>
		/// Reflects the last open or closed states that the page reported through mention_hint_open
		/// and font_list_open messages.
		/// </summary>
		public bool IsPopupOpen
		{
			get
			{
				return IsFontDialogOpen || IsMentionHintOpen;
			}
		}

		public EditContent()
		{
		}

		/// <summary>
		/// Built once per process: drops families whose name starts with "@", drops families
		/// CanRenderText rejects, removes case-insensitive duplicates and sorts by the current
		/// culture.
		/// </summary>
		public static IReadOnlyList<string> InstalledFontNames { get; } = Fonts.SystemFontFamilies
			.Where(x => x.ToString().StartsWith("@", StringComparison.OrdinalIgnoreCase) == false && CanRenderText(x))
			.Select(x => x.ToString())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(x => x, StringComparer.CurrentCulture)
			.ToArray();
		/// <summary>
		/// Judges the family by the first typeface that yields a glyph typeface; a family with
		/// none, or one that throws while probing, is kept by returning true.
		/// </summary>
		private static bool CanRenderText(FontFamily fontFamily)
		{
			try
			{
				foreach (var typeface in fontFamily.GetTypefaces())
				{
					if (typeface.TryGetGlyphTypeface(out var glyphTypeface))
					{
						return IsIconFont(glyphTypeface) == false && glyphTypeface.Symbol == false;
					}
				}
			}
			catch (Exception)
			{
			}
			return true;
		}

		private static bool IsIconFont(GlyphTypeface glyphTypeface)
		{
			var characterToGlyphMap = glyphTypeface.CharacterToGlyphMap;
			// A font that maps all 52 ASCII letters counts as a text font whatever else it
			// contains.
			if (Enumerable.Range('a', 26).Concat(Enumerable.Range('A', 26))
				.All(characterToGlyphMap.ContainsKey))
			{
				return false;
			}
			var characters = characterToGlyphMap.Keys;
			// Otherwise it is an icon font when more than half its mapped characters fall in 57344
			// to 63999; for example, 300 of 500 gives 600 > 500, so it is rejected.
			return characters.Count(x => x >= 57344 && x <= 63999) * 2 > characters.Count;
		}

		public async Task Initialize(ContentEditorControl control, WebView2 webBrowser, string theme, bool showSwitchThemeButton)
		{
			// Navigate returns before the page has loaded, so this polls a flag set by
			// NavigationCompleted every 100 ms. Each round checks the window, so a closed window
			// ends the wait with an exception instead of looping forever.
			async Task NavigateAsync(string uri)
			{
				var navigationCompleted = false;
				EventHandler<CoreWebView2NavigationCompletedEventArgs> onNavigationCompleted = (sender, e) => navigationCompleted = true;
				webBrowser.CoreWebView2.NavigationCompleted += onNavigationCompleted;
				try
				{
					webBrowser.CoreWebView2.Navigate(uri);
					while (navigationCompleted == false)
					{
						await Task.Delay(100);
						ValidateWindowState();
					}
				}
				finally
				{
					webBrowser.CoreWebView2.NavigationCompleted -= onNavigationCompleted;
				}
			}

			void ValidateWindowState()
			{
				var window = Window.GetWindow(webBrowser);
				if (window?.IsLoaded != true)
				{
					throw new InvalidOperationException("The editor window is no longer available.");
				}
			}

			this.control = control;
			this.webBrowser = webBrowser;

			if (this.webBrowserInitialized == false)
			{
				this.webBrowserInitialized = true;
				await this.webBrowser.EnsureCoreWebView2Async();
				this.webBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = true;
				this.webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
				this.webBrowser.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
			}

			// Both identifiers are hashed before they go into the page's query string.
			var machineId = CryptoUtil.MD5(Settings.Default.MachineID);
			var userId = CryptoUtil.MD5(string.Format("{0}", Settings.Default.UserID));
			var host = showSwitchThemeButton ? "true" : "false";
			var usePageCollection = control.EnablePageCollection ? "true" : "false";
			var useGlobalExplorer = control.EnableGlobalExplorer ? "true" : "false";

			// WebView2 navigates to an absolute URI only, so the page's path goes as a file URI.
			await NavigateAsync(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Editor/index.html").AbsoluteUri
				+ "?theme=" + theme
				+ "&mid=" + machineId
				+ "&uid=" + userId
				+ "&host=" + host
				+ "&usePageCollection=" + usePageCollection
				+ "&useGlobalExplorer=" + useGlobalExplorer);
			// The page can finish loading before its script is ready, so this polls is_ready every
			// 100 ms with no timeout.
			while (await ExecuteFunctionAsync("is_ready") != "true")
			{
				await Task.Delay(100);
			}
			// Runs before the message handler is attached, so messages the page sends during setup
			// are not processed.
			await ExecuteFunctionAsync("set_font_family", new JObject()
			{
				{ "fontFamily", new JArray(InstalledFontNames) },
				{ "fontSize", new JArray(Settings.Default.DefaultRichMessageFontSize) },
			});

			// Attached only after setup; the handler also ignores messages until IsInitialized is
			// set.
			SetEventHandler(true);
			this.IsInitialized = true;
		}

		/// <summary>
		/// Detaches only the message handler; the context menu handler stays attached to the
		/// browser.
		/// </summary>
		public void Dispose()
		{
			SetEventHandler(false);
		}

		private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
		{
			// Suppresses the menu outside editable regions, while editable targets keep the
			// browser's default menu.
			if (e.ContextMenuTarget.IsEditable == false)
			{
				e.Handled = true;
			}
		}

		private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
		{
			if (IsInitialized == false) { return; }

			var message = e.WebMessageAsJson;
			if (message == null) { return; }

			// Parse throws if the message is not a JSON object.
			var obj = JObject.Parse(message);
			var messageType = GetStringProperty(obj, "type");
			if (messageType == "focus" || messageType == "click")
			{
				// Highlighting is queued on the dispatcher at Render priority instead of running
				// inside the browser callback.
				DispatcherInvoker.InvokeAsync<Task>(new Func<Task>(async () =>
				{
					await this.control.HighlightSelectedItem();
				}), DispatcherPriority.Render);
				return;
			}
			if (messageType == "content_changed")
			{
				var handler = this.ContentChanged;
				if (handler == null) { return; }

				handler(this, EventArgs.Empty);
				return;
			}
			if (messageType == "mention_hint_open")
			{
				// A missing or null "value" counts as closed.
				this.IsMentionHintOpen = obj.Value<bool?>("value") == true;
				return;
			}
			if (messageType == "font_list_open")
			{
				this.IsFontDialogOpen = obj.Value<bool?>("value") == true;
				return;
			}
			if (messageType == "copy_to_clipboard")
			{
				var clipboard = GetStringProperty(obj, "value");
				if (string.IsNullOrEmpty(clipboard) == false)
				{
					Settings.Default.SetClipboard(clipboard);
				}
			}
		}

		/// <summary>
		/// Returns null when the property is absent; otherwise the token is converted to a string.
		/// </summary>
		internal static string GetStringProperty(JObject obj, string propertyName)
		{
			if (obj.TryGetValue(propertyName, out var token))
			{
				return token.Value<string>();
			}
			return null;
		}

		public async Task SetTheme(string theme)
		{
			var obj = new JObject();
			obj.Add("theme", JValue.FromObject(theme));
			await ExecuteFunctionAsync("set_theme", obj);
		}
		public async Task<string> GetHtml()
		{
			return await ExecuteFunctionAsync("get_html");
		}
		public async Task<string> GetPlainText()
		{
			return await ExecuteFunctionAsync("get_plain_text");
		}
		public async Task SetHtml(string html)
		{
			var obj = new JObject();
			obj.Add("html", JValue.FromObject(html));
			await ExecuteFunctionAsync("set_html", obj);
		}
		public async Task SetHtmlToPosition(int position, string innerHtml)
		{
			var obj = new JObject();
			// Positions are sent as strings, not numbers.
			obj.Add("position", JValue.FromObject(position.ToString()));
			obj.Add("innerHTML", JValue.FromObject(innerHtml));
			await ExecuteFunctionAsync("set_html_to_position", obj);
		}
		public async Task EnsureLineAfterPosition(int position)
		{
			var obj = new JObject();
			obj.Add("position", JValue.FromObject(position.ToString()));
			await ExecuteFunctionAsync("ensure_line_after_position", obj);
		}

		public async Task CommitHistory()
		{
			await ExecuteFunctionAsync("commit_history");
		}
		public async Task ChangeToSimpleToolBar()
		{
			await ExecuteFunctionAsync("change_to_simple_tool_bar");
		}
		public async Task SetMentionMembers(IEnumerable<MentionMember> members)
		{
			var obj = new JObject();
			// Each member becomes an object with profileImage and name, matching the keys the page
			// function reads.
			obj.Add("members", new JArray(members.Select(x => new JObject()
			{
				{ "profileImage", JValue.FromObject(x.ProfileImageUrl) },
				{ "name", JValue.FromObject(x.Name) },
			})));
			await ExecuteFunctionAsync("set_mention_members", obj);
		}

		public async Task SetDisable()
		{
			await ExecuteFunctionAsync("set_disable");
		}
		public async Task SetEnable()
		{
			await ExecuteFunctionAsync("set_enable");
		}
		public async Task SetFocus()
		{
			await ExecuteFunctionAsync("set_focus");
		}
		public async Task SetFocusAfterPosition(int position)
		{
			var obj = new JObject();
			obj.Add("position", JValue.FromObject(position.ToString()));
			await ExecuteFunctionAsync("set_focus_after_position", obj);
		}

		private async Task<string> ExecuteFunctionAsync(string functionName, JObject param = null)
		{
			// string.Format inserts the JObject's JSON text as the call argument, or nothing when
			// param is null, giving e.g. get_html(). ExecuteScriptAsync returns the result
			// JSON-encoded, and deserializing it as a string unwraps it.
			return JsonConvert.DeserializeObject<string>(await this.webBrowser.CoreWebView2.ExecuteScriptAsync(string.Format("{0}({1})", functionName, param)));
		}
		private void SetEventHandler(bool attach)
		{
			var webView2 = this.webBrowser;
			// Returns when Initialize has not run, so Dispose is harmless on a fresh instance.
			if (webView2 == null)
			{
				return;
			}
			var coreWebView2 = webView2.CoreWebView2;
			if (coreWebView2 != null)
			{
				// Removing before adding keeps at most one subscription when Initialize runs more
				// than once.
				coreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
				if (attach)
				{
					coreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
				}
			}
		}
	}
}
