/*
 * Shows a sign-in page in a modal WPF window that hosts WebView2, and returns the redirect URI
 * once navigation reaches it. AcquireAuthorizationCodeAsync hands the work to the UI dispatcher.
 * AuthorizationContext builds the window and awaits the dialog. AuthWindowState holds per-dialog
 * state that the event handlers write and the context reads after the dialog ends.
 */
using Microsoft.Identity.Client.Extensibility;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Jaldevo.App.Windows;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
	#region WebView2 Authentication Workaround

	/// <summary>
	/// Custom web UI implementation using WebView2 for better authentication compatibility
	/// </summary>
	internal partial class WebView2CustomWebUi : ICustomWebUi
	{
		public string Title { get; set; }
		public Window Owner { get; set; }

		public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
		{
			var context = new AuthorizationContext
			{
				redirectUri = redirectUri,
				cancellationToken = cancellationToken,
				WebUi = this,
				authorizationUri = authorizationUri,
			};
			context.cancellationToken.ThrowIfCancellationRequested();
			// WPF windows and WebView2 need the UI thread, so the work runs on the application
			// dispatcher; Unwrap turns the nested Task<Task<Uri>> into the inner result.
			var authResult = await Application.Current.Dispatcher.InvokeAsync(new Func<Task<Uri>>(context.RunAuthorizationAsync)).Task.Unwrap();
			return authResult;
		}

		internal sealed class AuthorizationContext
		{
			public CancellationToken cancellationToken;
			public WebView2CustomWebUi WebUi;
			public Uri authorizationUri;
			public Uri redirectUri;

			internal async Task<Uri> RunAuthorizationAsync()
			{
				var state = new AuthWindowState
				{
					AuthorizationContext = this,
					isClosed = false,
					initializationError = null,
					authResult = null,
					webView = new WebView2(),
				};
				cancellationToken.ThrowIfCancellationRequested();

				state.authWindow = new BaseWindow
				{
					Title = WebUi.Title,
					Owner = WebUi.Owner,
					WindowStartupLocation = WebUi.Owner is not null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
					Content = state.webView,
				};
				state.authWindow.Loaded += state.OnAuthWindowLoaded;
				state.authWindow.Closed += state.OnWindowClosed;
				state.webView.NavigationCompleted += state.OnNavigationCompleted;

				try
				{
					// The cancellation callback may fire on any thread; disposing the registration
					// once the dialog returns stops later callbacks.
					using (cancellationToken.Register(state.RegisterCloseOnCancel))
					{
						await state.authWindow.ShowDialogAsync();
					}

					// Checked before the other outcomes, so a cancelled run throws
					// OperationCanceledException even if a result or error was recorded.
					cancellationToken.ThrowIfCancellationRequested();
					if (state.initializationError is not null)
						throw state.initializationError;

					if (state.authResult == null)
						throw new Exception("Unexpected post-creation transition to Completed state.");

					return state.authResult;
				}
				finally
				{
					// Set before disposal so that handlers still pending, such as
					// OnAuthWindowLoaded after EnsureCoreWebView2Async, leave the window and
					// webview alone.
					state.isClosed = true;
					state.authWindow.Content = null;
					state.webView.Dispose();
				}
			}
		}

		internal sealed class AuthWindowState
		{
			public WebView2 webView;
			/// <summary>
			/// Set by the Closed event or by the finally block; every handler checks it before
			/// acting on the window.
			/// </summary>
			public bool isClosed;
			public Exception initializationError;
			public BaseWindow authWindow;
			public Uri authResult;
			public AuthorizationContext AuthorizationContext;
			public Action CloseAction;

			internal async void OnAuthWindowLoaded(object s, EventArgs e)
			{
				try
				{
					await webView.EnsureCoreWebView2Async();
					// The window can close while the core is initializing, so navigation is
					// skipped then.
					if (!isClosed)
						webView.Source = AuthorizationContext.authorizationUri;
				}
				catch (Exception ex)
				{
					if (!isClosed)
					{
						initializationError = ex;
						authWindow.Close();
					}
				}
			}

			internal void OnWindowClosed(object s, EventArgs e)
			{
				isClosed = true;
			}

			internal void OnNavigationCompleted(object s, CoreWebView2NavigationCompletedEventArgs e)
			{
				if (!e.IsSuccess)
					return;
				// The redirect carries the code in its query string: only the address before it is matched.
				if (webView.Source.GetLeftPart(UriPartial.Path) != AuthorizationContext.redirectUri.GetLeftPart(UriPartial.Path))
					return;

				authResult = webView.Source;
				authWindow.Close();
			}

			internal void RegisterCloseOnCancel()
			{
				var d = authWindow.Dispatcher;
				// Close is posted to the window's dispatcher, since cancellation can come from
				// another thread; the delegate is built once and reused on later calls.
				d.BeginInvoke(CloseAction = CloseAction ?? new Action(() =>
				{
					if (!isClosed)
						authWindow.Close();
				}));
			}
		}
	}
	#endregion

}
