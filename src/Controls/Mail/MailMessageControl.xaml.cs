/*
 * Hosts a message browser and gives its host window commands to refresh, print, reload, change
 * encoding and show logo or error pages, all passed through to that browser. Browser events drive
 * a context popup whose DataContext holds the message that every menu handler reads back. The
 * popup offers folder, label, project, read-state, spam, source and encoding actions. Zoom
 * requests from keys, the browser and the global UI option all go through ChangeBrowserZoom. That
 * method shows a percentage overlay and hides it again with a short timer. Only a control inside
 * MainWindow reads and writes the shared zoom option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using System.Timers;
using Jaldevo.Common;
using LanvaNo.Converters.Mail;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;
using Jaldevo.App.Windows;
using Jaldevo.Windows;
using Application = System.Windows.Application;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Text;

namespace LanvaNo.Controls.Mail;

/// <summary>
/// 메일 메시지 컨트롤
/// </summary>
public partial class MailMessageControl : UserControl
{
    // 초기화 완료 여부
    private bool isInitialized = false;

    // 스레드 관련뷰로 옮기기 버튼을 클릭했을 때
    public event EventHandler<MessageBaseVM> ClickMoveToRelatedThreadButton;

    // 인쇄가 끝난 후 발생하는 이벤트
    public event Action ClosedPrintDialog;

    // 화면 확대 시 인디케이터 표시를 위한 타이머
    private Timer zoomDisplayTimer;

    // 브라우저 확대율이 변경 되었을 때
    public event EventHandler<double> ZoomChanged;

    #region 생성자, 컨트롤 이벤트

    public MailMessageControl()
    {
        // The browser handlers are attached after InitializeComponent because messageBrowser comes
        // from the XAML.
        InitializeComponent();

        InitializeZoom();
        SetMessageBrowserEventHandlers();
    }

    private void UcControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (isInitialized == false)
        {
            // The window is captured on first load so the global option handler is detached and
            // the timer released when that window closes.
            Window.GetWindow(this).Closed += (_s, _e) =>
            {
                SetUIOptionEventListener(false);

                zoomDisplayTimer?.Dispose();
            };

            SetUIOptionEventListener(true);

            isInitialized = true;
        }
    }

    private void SetUIOptionEventListener(bool attach)
    {
        var uiOption = LanvaNo.Types.Option.UIOption.Instance;

        // The handler is always removed first, so calling this with true twice never subscribes
        // twice, and calling it with false only detaches.
        uiOption.MessageZoomChanged -= UIOption_MessageZoomChanged;

        if (attach)
        {
            uiOption.MessageZoomChanged += UIOption_MessageZoomChanged;
        }
    }

    private void SetMessageBrowserEventHandlers()
    {
        messageBrowser.DropdownMenuRequested += MessageBrowser_DropdownMenuRequested;

        // The encoding menu is rebuilt each time the browser finishes initializing.
        messageBrowser.BrowserInitialized += (s, e) => BuildEncodingMenu();

        messageBrowser.MoveToRelatedThreadRequested += (s, messageVM) => ClickMoveToRelatedThreadButton?.Invoke(this, messageVM);

        messageBrowser.PrintDialogClosed += (s, e) => ClosedPrintDialog?.Invoke();

        messageBrowser.ZoomFactorChanged += MessageBrowser_ZoomFactorChanged;
    }

    private void MessageBrowser_DropdownMenuRequested(object sender, MessageBaseVM messageVM)
    {
        // Cursor.Position is in physical pixels. TransformFromDevice converts it to WPF
        // device-independent units, so at 150% scaling a cursor at (300,150) becomes (200,100).
        var cursor = System.Windows.Forms.Cursor.Position;
        var position = new Point(cursor.X, cursor.Y);
        var source = PresentationSource.FromVisual(this);
        if (source?.CompositionTarget != null)
        {
            position = source.CompositionTarget.TransformFromDevice.Transform(position);
        }

        // The 6-unit offset opens the menu just below and right of the pointer, here at (206,106).
        TogglePopupMenu(messageVM, new Point(position.X + 6, position.Y + 6));
    }

    internal async Task OpenMemoDialog(MessageBaseVM message)
    {
        // Memo dialogs apply only to mail messages; other message types are ignored without error.
        if (message is MailMessageVM mail) await messageBrowser.OpenMemoDialog(mail);
    }

    public void Reload()
    {
        messageBrowser.ReloadDocument();
    }

    public void Refresh(MessageBaseVM messageVM, bool enableTheradView, RefreshDataMenuMode menuMode)
    {
        messageBrowser.Refresh(messageVM, enableTheradView, menuMode);
    }

    public Task Refresh(CirculationMemberVM memberVM)
    {
        return messageBrowser.Refresh(memberVM);
    }

    public void Print(MessageBaseVM messageVM)
    {
        messageBrowser.Print(messageVM);
    }

    public void ShowLogoPage()
    {
        messageBrowser.ShowLogoPage();
    }

    public void ShowErrorPage(string errorMessage, Action reloadFromError)
    {
        messageBrowser.ShowErrorPage(errorMessage, reloadFromError);
    }

    public async Task ChangeEncoding(MessageBaseVM messageVM, EncodingInfo encoding)
    {
        await ChangeContentEncoding(messageVM, encoding);
    }

    private void UcControl_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            messageBrowser.InvokeFocusHyperlink();
        }
    }
    #endregion

    #region 팝업 메뉴

    /// <summary>
    /// Acts as a toggle: a second request while the popup is open only closes it.
    /// </summary>
    internal void TogglePopupMenu(MessageBaseVM messageVM, Point screenPosition)
    {
        if (PmOption.IsPopupOpen)
        {
            ClosePopupMenu();
        }
        else
        {
            // With Absolute placement the offsets are screen coordinates, which matches the
            // converted cursor point from the dropdown request.
            PmOption.Placement = PlacementMode.Absolute;
            PmOption.HorizontalOffset = screenPosition.X;
            PmOption.VerticalOffset = screenPosition.Y;
            // Every menu item handler below reads this DataContext to find the message it acts on.
            PmOption.DataContext = messageVM;
            PmOption.IsPopupOpen = true;
        }
    }

    internal void ClosePopupMenu()
    {
        if (PmOption.IsPopupOpen)
        {
            PmOption.IsPopupOpen = false;
        }
    }

    private async Task ChangeContentEncoding(MessageBaseVM messageVM, EncodingInfo encodingInfo = null)
    {
        // A null encoding passes a null name, which the automatic item uses to reload the body
        // with its default charset.
        await messageVM.LoadMailBodyAsync(encodingInfo?.Name);

        // 새로운 본문을 브라우저에 입력
        messageBrowser.RefreshBody(messageVM);
    }

    /// <summary>
    /// Each label becomes a button whose Tag holds the MailLabel, so the callback receives the
    /// clicked item and can read the label back from Tag.
    /// </summary>
    internal static void BuildLabelMenu(BarSubItem parent, List<MailLabel> labels, Func<BarButtonItem, Task> subItemClickEvent)
    {
        var converter = new LabelImageConverter();

        foreach (var label in labels)
        {
            var item = new BarButtonItem()
            {
                Glyph = (ImageSource)converter.Convert(label, typeof(ImageSource), null, null),
                Content = label.Name,
                Tag = label
            };

            item.ItemClick += async (s, args) => await subItemClickEvent(args.Item as BarButtonItem);

            parent.Items.Add(item);
        }
    }

    private void BuildEncodingMenu()
    {
        // Clearing first keeps repeated browser initialization from appending a second copy of the
        // list.
        if (bsiEncoding.Items.OfType<object>().Any())
        {
            bsiEncoding.Items.Clear();
        }

        // This first entry has a null Tag, and the click and check logic treat that as automatic
        // charset detection.
        var autoItem = new BarCheckItem()
        {
            Content = "",
            Tag = null
        };

        bsiEncoding.Items.Add(autoItem);
        autoItem.ItemClick += EncodingItem_ItemClick;
        bsiEncoding.Items.Add(new BarItemSeparator());

        // Every encoding the runtime reports gets one checkable item, with its EncodingInfo kept
        // in Tag.
        foreach (var encoding in Encoding.GetEncodings().ToList())
        {
            var item = new BarCheckItem()
            {
                Content = encoding.DisplayName,
                Tag = encoding
            };

            item.ItemClick += EncodingItem_ItemClick;

            bsiEncoding.Items.Add(item);
        }
    }

    private async void EncodingItem_ItemClick(object s, ItemClickEventArgs ev)
    {
        var checkItem = ev.Item as BarCheckItem;

        // Separators and other non-check items fall out here.
        if (checkItem == null) return;

        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        // The automatic item yields null here, which requests the default decoding.
        var encoding = checkItem.Tag as EncodingInfo;

        await ChangeContentEncoding(messageVM, encoding);

        // Check marks change only after the body has reloaded, and then exactly one item, the
        // clicked one, is checked.
        foreach (var item in bsiEncoding.Items.OfType<BarCheckItem>())
        {
            item.IsChecked = item == checkItem;
        }
    }

    /// <summary>
    /// Mirrors the message's current charset in the menu. Items with an encoding match by exact,
    /// case-sensitive name, and the automatic item is checked only when the charset is null or
    /// empty.
    /// </summary>
    private void UpdateEncodingMenuCheck(MessageBaseVM currentMessage)
    {
        foreach (var item in bsiEncoding.Items.OfType<BarCheckItem>())
        {
            var encoding = item.Tag as EncodingInfo;

            if (encoding != null)
            {
                item.IsChecked = string.Equals(encoding.Name, currentMessage.MailBody.Charset);
            }
            else
            {
                item.IsChecked = string.IsNullOrEmpty(currentMessage.MailBody.Charset);
            }
        }
    }

    #region 팝업메뉴 클릭 이벤트

    private async void BbiMoveToFolder_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Moving, copying and reporting spam need a MailMessageVM; other message kinds make these
        // items do nothing.
        var messageVM = PmOption.DataContext as MailMessageVM;

        if (messageVM == null) return;

        await MailWindowExtensions.MoveToFolderAsync(Window.GetWindow(this), MainWindow.MailVM, messageVM, true);
    }

    private async void BbiCopyToFolder_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MailMessageVM;

        if (messageVM == null) return;

        await MailWindowExtensions.CopyToFolderAsync(Window.GetWindow(this), MainWindow.MailVM, messageVM, true);
    }

    private async void BbiNewLabel_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        // The shared helpers take a list, so the single popup message is wrapped in a one-element
        // list.
        var messages = new List<MessageBaseVM>();

        messages.Add(messageVM);

        await MailWindowExtensions.ApplyNewLabel(Window.GetWindow(this), messages);
    }

    private async void BbiRemoveFromAllLabels_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        var messages = new List<MessageBaseVM>();

        messages.Add(messageVM);

        await MailWindowExtensions.RemoveFromAllLabels(Window.GetWindow(this), messages);
    }

    private void BbiCopyToNewProject_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        // The new-project window starts from the current project's folder and receives the message
        // to copy.
        var project = MainWindow.Project;

        var folder = project.ProjectFolderVM;

        var messages = new List<MessageBaseVM>();

        messages.Add(messageVM);

        var wnd = new ProjectNewWindow(project, folder, messages, Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner))
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Window.GetWindow(this)
        };

        wnd.ShowDialog();
    }

    private void BbiCopyToProject_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        var project = MainWindow.Project;

        var messages = new List<MessageBaseVM>();

        messages.Add(messageVM);

        var wnd = new CopyToProjectWindow(project, messages, Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner))
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Window.GetWindow(this)
        };

        wnd.ShowDialog();
    }

    private async void BbiMarkAsRead_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        // The boolean chooses the target state: true marks the message read, false marks it
        // unread.
        await MailWindowExtensions.MarkAsReadAsync(messageVM, true);
    }

    private async void BbiMarkAsUnread_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        await MailWindowExtensions.MarkAsReadAsync(messageVM, false);
    }

    private async void BbiDelete_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        await MailWindowExtensions.DeleteMessage(Window.GetWindow(this), messageVM);
    }

    private async void BbiSpam_ItemClick(object sender, ItemClickEventArgs args)
    {
        var messageVM = PmOption.DataContext as MailMessageVM;

        if (messageVM == null) return;

        await MailWindowExtensions.MoveSpamMail(Window.GetWindow(this), MainWindow.MailVM, messageVM, true);
    }

    private async void ViewSource_ItemClick(object sender, ItemClickEventArgs args)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        await MailWindowExtensions.ViewSource(Window.GetWindow(this), messageVM);
    }

    private void BbiPrint_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        PrintHelper.PrintMessage(messageVM);
    }

    private async void BbiOpenWindow_ItemClick(object sender, ItemClickEventArgs e)
    {
        var messageVM = PmOption.DataContext as MessageBaseVM;

        if (messageVM == null) return;

        await MailWindowExtensions.OpenNewWindow(Window.GetWindow(this), messageVM);
    }

    private void BbiCustomizeMenu_ItemClick(object sender, ItemClickEventArgs e)
    {
        var wnd = new PopupMenuPreviewWindow()
        {
            Owner = Window.GetWindow(this)
        };

        wnd.ShowDialog();
    }
    #endregion
    #endregion

    #region 화면 확대/축소

    private void InitializeZoom()
    {
        // An interval of 400 milliseconds: the overlay hides about 0.4 s after the last zoom step.
        zoomDisplayTimer = new Timer(400);
        zoomDisplayTimer.Elapsed += ZoomDisplayTimer_Elapsed;
    }

    private void UIOption_MessageZoomChanged(object sender, double zoom)
    {
        // Only a control inside MainWindow follows the shared zoom option; copies in other windows
        // keep their own zoom.
        if (Window.GetWindow(this) is MainWindow)
        {
            ChangeBrowserZoom(zoom);
        }
    }

    private void MessageBrowser_KeyUp(object sender, KeyEventArgs e)
    {
        // Every key release is marked handled and closes the popup, Escape included, before zoom
        // shortcuts are checked.
        e.Handled = true;

        ClosePopupMenu();

        if (e.Key == Key.Escape) return;

        // Equality means Ctrl alone: Ctrl+Shift+Plus, for example, does not zoom.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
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
    }

    private void MessageBrowser_ZoomFactorChanged(object sender, EventArgs e)
    {
        // Zoom changes made inside the browser still go through the shared path, so the overlay
        // and the stored option stay in step.
        ChangeBrowserZoom(messageBrowser.ZoomFactor);
    }

    private void ChangeBrowserZoom(double zoom)
    {
        SetZoomFactor(zoom);

        // Stopping before starting restarts the countdown, so quick repeated steps keep the
        // overlay up until 400 ms after the last one.
        zoomDisplayTimer.Stop();
        ZoomPanel.Visibility = Visibility.Visible;
        zoomDisplayTimer.Start();

        // The label reads the browser's factor after it is applied and truncates it: a factor of
        // 1.1 shows "110 %", and 0.999 would show "99 %".
        tbZoom.Text = $"{(int)(messageBrowser.ZoomFactor * 100)} %";

        if (Window.GetWindow(this) is MainWindow)
        {
            // Persisting from MainWindow only keeps zoom set in secondary windows from changing
            // the shared default.
            LanvaNo.Types.Option.UIOption.Instance.MessageZoom = zoom;
        }
    }

    private void SetZoomFactor(double zoom)
    {
        // ZoomChanged is raised after every applied zoom, whichever of the paths below requested
        // it.
        messageBrowser.SetZoomFactor(zoom);

        // 관련창 닫기하고 MainWindow 창을 통해 처리하면 UIOption.Instance.MessageZoom 멤버변수 값이 세팅되지 않아서 다음과 같이 처리
        ZoomChanged?.Invoke(this, zoom);
    }

    /// <summary>
    /// System.Timers.Timer fires on a thread-pool thread, so the timer is stopped to fire once and
    /// the UI change is sent to the dispatcher.
    /// </summary>
    private void ZoomDisplayTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        zoomDisplayTimer.Stop();

        Dispatcher.Invoke(() => ZoomPanel.Visibility = Visibility.Collapsed);
    }

    private void ZoomIn()
    {
        // Steps by 0.1 of the current factor, so 1.0 becomes 1.1 and then 1.2. No range limit is
        // applied here.
        ChangeBrowserZoom(messageBrowser.ZoomFactor + 0.1);
    }

    private void ZoomOut()
    {
        ChangeBrowserZoom(messageBrowser.ZoomFactor - 0.1);
    }

    private void ResetZoom()
    {
        // A factor of 1 is 100 %, used by Ctrl+0 and by the overlay's reset button.
        ChangeBrowserZoom(1);
    }

    private void SbResetZoom_Click(object sender, RoutedEventArgs e)
    {
        ResetZoom();
    }
    #endregion
}
