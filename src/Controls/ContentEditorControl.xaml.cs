/*
 * Hosts a rich text editor inside the browser control `webBrowser`, driven through an
 * `EditContent` wrapper that the public async methods mostly forward to. On each Loaded event the
 * control starts a one-time initialization of `editContent`. When that succeeds it sets
 * `IsEditorLoaded` and raises `EditorLoaded`. Closing the window disposes the wrapper and the
 * browser. Dark themes flow from `DarkEditorThemeRegistryName` into the read-only
 * `DarkEditorTheme`, which is used only while the general option `IsDarkTheme` is on. Every zoom
 * change goes through `ChangeBrowserZoom`, which saves the factor to `OtherOption` and briefly
 * shows a zoom panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using MessageViewModel;
using Microsoft.Web.WebView2.Core;
using LanvaNo.Types.Project;

namespace LanvaNo.Controls
{
    public partial class ContentEditorControl : UserControl
    {
        /// <summary>
        /// Makes sure the window Closed handler is attached only once, because WPF can raise Loaded
        /// more than once for the same control.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Set when the window closes, so `InitEditContent` can swallow exceptions from a browser
        /// torn down in the middle of initialization.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Busy flag that makes overlapping `InitEditContent` calls wait instead of initializing
        /// `editContent` twice.
        /// </summary>
        private bool isLoadingWebBrowser = false;

        /// <summary>
        /// Number of `SetHtmlContent` calls in flight, so the loading overlay and disabled state
        /// cover the whole overlap.
        /// </summary>
        private int runningSetHtmlCounter = 0;

        /// <summary>
        /// Hides the zoom panel 500 ms after the last zoom change; its Elapsed event is raised off
        /// the UI thread.
        /// </summary>
        private readonly System.Timers.Timer zoomDisplayTimer;

        /// <summary>
        /// Only this class can set it, through the key; it becomes true after a successful
        /// initialization and is never reset to false here.
        /// </summary>
        private static readonly DependencyPropertyKey IsEditorLoadedPropertyKey =
            DependencyProperty.RegisterReadOnly(
            nameof(IsEditorLoaded),
            typeof(bool),
            typeof(ContentEditorControl),
            new PropertyMetadata(false));

        /// <summary>
        /// Starts as "red"; `ToggleDarkEditorTheme` alternates it between "black" and "red".
        /// </summary>
        private static readonly DependencyPropertyKey DarkEditorThemePropertyKey =
            DependencyProperty.RegisterReadOnly(
            nameof(DarkEditorTheme),
            typeof(string),
            typeof(ContentEditorControl),
            new PropertyMetadata("red"));

        /// <summary>
        /// Public, bindable source for the dark theme; each non-null value is copied into
        /// `DarkEditorTheme`.
        /// </summary>
        public static readonly DependencyProperty DarkEditorThemeRegistryNameProperty =
            DependencyProperty.Register(
            nameof(DarkEditorThemeRegistryName),
            typeof(string),
            typeof(ContentEditorControl),
            new PropertyMetadata(null, DarkEditorThemeRegistryNameChanged));

        private static void DarkEditorThemeRegistryNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ContentEditorControl coontentEditorControl)
            {
                return;
            }

            coontentEditorControl.UpdateDarkEditorTheme();
        }

        public bool UseDefaultFontContainer { get; set; }
        public bool UseMention { get; set; }

        public bool IsPopupOpen => editContent.IsPopupOpen;

        public bool IsEditorLoaded
        {
            get => (bool)GetValue(IsEditorLoadedPropertyKey.DependencyProperty);
        }

        public string DarkEditorTheme
        {
            get => (string)GetValue(DarkEditorThemePropertyKey.DependencyProperty);
        }

        public string DarkEditorThemeRegistryName
        {
            get => (string)GetValue(DarkEditorThemeRegistryNameProperty);
            set => SetValue(DarkEditorThemeRegistryNameProperty, value);
        }

        public event EventHandler EditorLoaded;
        public event EventHandler ContentChanged;

        /// <summary>
        /// Relays the wrapper's ContentChanged with this control as sender and the original event
        /// args.
        /// </summary>
        private void EditContent_ContentChanged(object sender, EventArgs e)
        {
            EventHandler eventHandler = ContentChanged;
            if (eventHandler == null)
            {
                return;
            }

            eventHandler(this, e);
        }

        private readonly EditContent editContent;
        /// <summary>
        /// The timer is created but not started here, and `editContent` has no browser until
        /// `InitEditContent` passes it `webBrowser`.
        /// </summary>
        public ContentEditorControl()
        {
            zoomDisplayTimer = new System.Timers.Timer(500);
            zoomDisplayTimer.Elapsed += ZoomDisplayTimer_Elapsed;

            editContent = new EditContent();
            editContent.ContentChanged += EditContent_ContentChanged;

            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (!isInitialized)
            {
                // Marks the control disposed before disposing the browser, so an initialization
                // still running fails into the filtered catch.
                Window.GetWindow(this).Closed += (s, ev) =>
                {
                    editContent.Dispose();
                    SetUIOptionEventListener(false);
                    isDisposed = true;
                    webBrowser.Dispose();
                };
                isInitialized = true;
            }

            // Runs on every Loaded; later calls return early once `editContent.IsInitialized` is
            // true.
            await InitEditContent();
        }

        private async Task InitEditContent()
        {
            // Polls every 100 ms while another call is initializing; after that call finishes, the
            // IsInitialized check ends this one.
            while (isLoadingWebBrowser)
            {
                await Task.Delay(100);
            }

            if (editContent.IsInitialized)
            {
                return;
            }

            try
            {
                isLoadingWebBrowser = true;

                await editContent.Initialize(this, webBrowser, GetCurrentEditorTheme(), UIOptionManager.GetGeneralOption().IsDarkTheme);

                // The theme listener is attached only after initialization succeeded.
                SetUIOptionEventListener(true);
                RestoreBrowserZoom();
            }
            catch when (isDisposed == true)
            {
                return;
            }
            finally
            {
                isLoadingWebBrowser = false;
            }

            SetValue(IsEditorLoadedPropertyKey, true);
            EditorLoaded?.Invoke(this, EventArgs.Empty);
        }

        private void RestoreBrowserZoom()
        {
            // Reapplies the factor that `ChangeBrowserZoom` saved, so zoom persists across
            // editors.
            webBrowser.ZoomFactor = OtherOption.Current.EditorZoomFactor;
        }

        private void UpdateDarkEditorTheme()
        {
            // A null name is ignored, so `DarkEditorTheme` keeps its previous value.
            var darkEditorThemeRegistryName = DarkEditorThemeRegistryName;
            if (darkEditorThemeRegistryName == null)
            {
                return;
            }

            SetValue(DarkEditorThemePropertyKey, darkEditorThemeRegistryName);
        }

        private string GetCurrentEditorTheme()
        {
            // Example: with dark mode off this returns "_default"; with it on and
            // `DarkEditorTheme` at "red" it returns "red".
            if (UIOptionManager.GetGeneralOption().IsDarkTheme)
            {
                return DarkEditorTheme;
            }

            return "_default";
        }

        public async Task ToggleDarkEditorTheme()
        {
            if (UIOptionManager.GetGeneralOption().IsDarkTheme == false)
            {
                return;
            }

            // Any value other than "black" gives "black", so repeated toggles go "red", "black",
            // "red".
            string theme = (DarkEditorTheme != "black") ? "black" : "red";

            // This can trigger the changed callback, which copies the name; the explicit SetValue
            // also covers the case where the name was unchanged and no callback fired.
            DarkEditorThemeRegistryName = theme;
            SetValue(DarkEditorThemePropertyKey, theme);

            await editContent.SetTheme(theme);
        }

        private void SetUIOptionEventListener(bool attach)
        {
            // Removing the handler first means repeated attach calls never subscribe twice, and
            // passing false simply detaches it.
            UIOptionManager.GetGeneralOption().IsDarkThemeChanged -= GeneralOption_IsDarkThemeChanged;

            if (attach)
            {
                UIOptionManager.GetGeneralOption().IsDarkThemeChanged += GeneralOption_IsDarkThemeChanged;
            }
        }

        /// <summary>
        /// Async void handler that re-reads the dark flag on each change and applies "_default" or
        /// the dark theme.
        /// </summary>
        private async void GeneralOption_IsDarkThemeChanged(object sender, bool e)
        {
            await editContent.SetTheme(GetCurrentEditorTheme());
        }

        public async Task<string> GetHtmlContent()
        {
            return await editContent.GetHtml();
        }

        public async Task<string> GetPlainText()
        {
            return await editContent.GetPlainText();
        }

        public async Task SetHtmlContent(string html)
        {
            try
            {
                // Example: with two overlapping calls, the first (counter 1) shows the overlay,
                // the second (counter 2) changes nothing, and the overlay is hidden only when the
                // counter returns to 0.
                runningSetHtmlCounter++;
                if (runningSetHtmlCounter == 1)
                {
                    pbeLoading.Visibility = Visibility.Visible;

                    IsEnabled = false;
                }

                await editContent.SetHtml(html);
            }
            finally
            {
                // Runs even if `SetHtml` throws, so the overlay and disabled state cannot get
                // stuck.
                runningSetHtmlCounter--;
                if (runningSetHtmlCounter == 0)
                {
                    pbeLoading.Visibility = Visibility.Collapsed;

                    IsEnabled = true;
                }
            }
        }

        public async Task SetHtmlToPosition(int position, string innerHtml)
        {
            await editContent.SetHtmlToPosition(position, innerHtml);
        }

        public async Task EnsureLineAfterPosition(int position)
        {
            await editContent.EnsureLineAfterPosition(position);
        }

        public async Task CommitHistory()
        {
            await editContent.CommitHistory();
        }

        public async Task ChangeToSimpleToolBar()
        {
            await editContent.ChangeToSimpleToolBar();
        }

        public async Task SetMentionMembers(IEnumerable<MentionMember> members)
        {
            await editContent.SetMentionMembers(members);
        }

        /// <summary>
        /// Disables the editor inside the page and also stops WPF input from reaching the browser.
        /// </summary>
        public async Task SetDisable()
        {
            await editContent.SetDisable();
            webBrowser.IsEnabled = false;
            webBrowser.IsHitTestVisible = false;
        }

        public async Task SetEnable()
        {
            await editContent.SetEnable();
            webBrowser.IsEnabled = true;
            webBrowser.IsHitTestVisible = true;
        }

        private void WebBrowser_KeyUp(object sender, KeyEventArgs e)
        {
            // The modifiers must equal Control exactly, so combinations such as Ctrl+Shift are
            // ignored.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }

            if (e.Key == Key.OemPlus)
            {
                ZoomIn();
            }
            else if (e.Key == Key.OemMinus)
            {
                ZoomOut();
            }
            else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                ResetZoom();
            }
        }

        private void SbResetZoom_Click(object sender, RoutedEventArgs e)
        {
            ResetZoom();
        }

        private void ZoomIn()
        {
            // Steps by 0.1; for example, 1.0 becomes 1.1 and is shown as 110.
            ChangeBrowserZoom(webBrowser.ZoomFactor + 0.1);
        }

        private void ZoomOut()
        {
            ChangeBrowserZoom(webBrowser.ZoomFactor - 0.1);
        }

        private void ResetZoom()
        {
            ChangeBrowserZoom(1);
        }

        /// <summary>
        /// Sends any zoom change reported by the browser through the same path, so it is also saved
        /// and shown.
        /// </summary>
        private void WebBrowser_ZoomFactorChanged(object sender, EventArgs e)
        {
            ChangeBrowserZoom(webBrowser.ZoomFactor);
        }

        private void ChangeBrowserZoom(double zoom)
        {
            webBrowser.ZoomFactor = zoom;

            OtherOption.Current.EditorZoomFactor = zoom;

            // The cast truncates, so a factor of 1.25 is displayed as 125.
            tbZoom.Text = string.Format(Localization.Message_Zoom, (int)(webBrowser.ZoomFactor * 100));

            ZoomPanel.Visibility = Visibility.Visible;

            // Stopping and then starting restarts the 500 ms countdown, so the panel stays visible
            // while zooming continues.
            zoomDisplayTimer.Stop();
            zoomDisplayTimer.Start();
        }

        private void ZoomDisplayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer keeps it from firing again, since `System.Timers.Timer` repeats
            // by default.
            zoomDisplayTimer.Stop();

            // Elapsed runs on a thread-pool thread, so the visibility change is marshalled to the
            // UI thread.
            Dispatcher.Invoke(() =>
            {
                ZoomPanel.Visibility = Visibility.Collapsed;
            });
        }

        public async Task FocusToEditor()
        {
            // Places the caret inside the editor page first, then gives WPF keyboard focus to the
            // browser so typing reaches it.
            await editContent.SetFocus();

            webBrowser.Focus();
        }

        public async Task FocusToEditorAfterPosition(int position)
        {
            await editContent.SetFocusAfterPosition(position);

            webBrowser.Focus();
        }
    }
}
