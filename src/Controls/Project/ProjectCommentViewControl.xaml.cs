/*
 * Shows one project comment in an embedded comment browser, with a collapsible bottom tab listing
 * related mails and a zoom overlay. Setting CommentVM clears the browser and runs Update, which
 * loads the view model asynchronously and, if it is still current, sets mail editability,
 * initialises the bottom tab and shows the comment. Adding or removing related mails sends a
 * cloned comment through ProjectAPIHelper and raises CommentSaved; the browser's own save and
 * delete events are forwarded as well. Zoom changes from the browser or from the shared UIOption
 * setting pass through ChangeBrowserZoom, which shows a percentage label for about a second. The
 * UIOption subscription is attached on the first Loaded and removed when the hosting window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Types.Option;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectCommentViewControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectCommentViewControl : UserControl
    {
        /// <summary>
        /// 댓글 VM
        /// </summary>
        public ProjectCommentVM CommentVM
        {
            get => (ProjectCommentVM)GetValue(CommentVMProperty);
            set => SetValue(CommentVMProperty, value);
        }

        /// <summary>
        /// 댓글 VM
        /// </summary>
        public static readonly DependencyProperty CommentVMProperty = DependencyProperty.Register
        (
            "CommentVM",
            typeof(ProjectCommentVM),
            typeof(ProjectCommentViewControl),
            new PropertyMetadata(null, CommentChanged)
        );

        /// <summary>
        /// Makes UcCommentView_Loaded do its setup only once, since Loaded can fire more than once
        /// for a WPF element.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Whether the related-mail bottom row is open; set by InitTab, toggled by clicks near the
        /// tab header, applied by UpdateBottomTabVisible.
        /// </summary>
        private bool expandedBottomTab;

        /// <summary>
        /// Bumped by each Update call, so a load that finishes after a newer one started can tell
        /// it is stale. Example: call A sets 1, call B sets 2 while A awaits, then A sees 1 != 2
        /// and drops its result.
        /// </summary>
        private int commentUpdateVersion;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
        /// goes through the Dispatcher.
        /// </summary>
        private Timer zoomDisplayTimer;

        #region Event

        /// <summary>
        /// 삭제 버튼 클릭
        /// </summary>
        public event EventHandler<ProjectCommentVM> DeleteButtonClick;

        /// <summary>
        /// 삭제 버튼 클릭
        /// </summary>
        private void OnDeleteButtonClick(object s, ProjectCommentVM commentVM)
        {
            DeleteButtonClick?.Invoke(this, commentVM);
        }

        /// <summary>
        /// 댓글 저장됨
        /// </summary>
        public event EventHandler<ProjectComment> CommentSaved;

        /// <summary>
        /// 댓글 저장됨
        /// </summary>
        private void OnCommentSaved(object s, ProjectComment comment)
        {
            CommentSaved?.Invoke(this, comment);
        }
        #endregion

        /// <summary>
        /// 댓글 변경됨
        /// </summary>
        private static async void CommentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ProjectCommentViewControl control)
            {
                return;
            }

            // Clearing first keeps the old comment from showing while the new one loads, and a
            // null new value leaves the browser empty.
            control.commentBrowser.ClearComment();

            var commentVM = e.NewValue as ProjectCommentVM;
            if (commentVM is null)
            {
                return;
            }

            await control.Update();
        }

        /// <summary>
        /// 컨스트럭터
        /// </summary>
        public ProjectCommentViewControl()
        {
            InitializeComponent();

            // The browser's DeleteButtonClick is passed on as DeleteButtonClick.
            commentBrowser.DeleteButtonClick += (s, commentVM) => OnDeleteButtonClick(s, commentVM);
            // Saves made inside the browser are passed on as this control's CommentSaved.
            commentBrowser.CommentSaved += (s, comment) => OnCommentSaved(s, comment);

            // expandedBottomTab starts false, so the bottom row starts at its minimum height with
            // the splitter disabled.
            UpdateBottomTabVisible();
        }

        private void UcCommentView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            InitializeZoom();

            SetUIOptionEventListener(true);

            // Drops the app-wide zoom subscription when the hosting window closes.
            Window.GetWindow(this).Closed += (_s, _e) => SetUIOptionEventListener(false);
        }

        private void SetUIOptionEventListener(bool attach)
        {
            // Removing before adding keeps at most one subscription; removing a handler that is
            // not attached does nothing.
            UIOption.Instance.CommentZoomChanged -= UIOption_CommentZoomChanged;

            if (attach)
            {
                UIOption.Instance.CommentZoomChanged += UIOption_CommentZoomChanged;
            }
        }

        private async Task Update()
        {
            var version = ++commentUpdateVersion;

            // Captured so the checks after the await compare against the view model this call
            // started with.
            var commentVM = CommentVM;
            if (commentVM is null)
            {
                return;
            }

            await commentVM.LoadAsync();

            // Stops if a newer Update has started, CommentVM was replaced during the load, or the
            // view model did not end up loaded.
            if (version != commentUpdateVersion || !ReferenceEquals(commentVM, CommentVM) || !commentVM.IsLoaded)
            {
                return;
            }

            UpdateRelatedMailEditable(commentVM);
            InitTab(commentVM);

            commentBrowser.ShowComment(commentVM);
        }

        private void UpdateRelatedMailEditable(ProjectCommentVM commentVM)
        {
            bool IsEditable()
            {
                if (commentVM is null)
                {
                    return false;
                }

                // Only new comments or ones the user can edit allow adding and removing related
                // mails; otherwise the add button is collapsed and the list's remove button is
                // turned off.
                return commentVM.IsNew || commentVM.CanEdit;
            }

            var isEditable = IsEditable();
            sbAddRelatedMail.Visibility = isEditable ? Visibility.Visible : Visibility.Collapsed;
            pilcMailList.AllowRemoveBarButton = isEditable;
        }

        /// <summary>
        /// 아래 탭 초기화
        /// </summary>
        public void InitTab(ProjectCommentVM projectCommentVM)
        {
            // Ignores any view model that is not the same instance ucCommentView currently holds.
            if (!ReferenceEquals(projectCommentVM, ucCommentView.CommentVM))
            {
                return;
            }

            // The tab opens when the comment has related messages and closes otherwise, overriding
            // any earlier manual toggle.
            expandedBottomTab = projectCommentVM.Comment.HasRelatedMessages;

            UpdateBottomTabVisible();
        }

        private void TiRelatedMail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns true when the click lies within tiRelatedMail's bounds widened by margin on
            // the left, top and right, and by margin below. Example: with ActualWidth 100 and
            // margin 5, X = 104 counts, while X = 105 and X = -5 do not.
            bool IsPointOutsideElement(FrameworkElement element, double margin = 5.0)
            {
                var position = e.GetPosition(element);
                if (position.Y <= -margin)
                {
                    return false;
                }
                if (position.X <= -margin)
                {
                    return false;
                }
                if (position.X >= (element.ActualWidth + margin))
                {
                    return false;
                }

                return position.Y < (element.ActualHeight + margin);
            }

            // Clicks outside that area, such as in the tab's content, do not toggle the row.
            if (!IsPointOutsideElement(tiRelatedMail))
            {
                return;
            }

            expandedBottomTab = !expandedBottomTab;
            UpdateBottomTabVisible();
        }

        /// <summary>
        /// 아래 탭 표시 여부 갱신
        /// </summary>
        private void UpdateBottomTabVisible()
        {
            if (expandedBottomTab)
            {
                // A height of 50 or more that the user dragged to is kept; only smaller heights
                // are raised to 50.
                if (RdBottom.Height.Value < 50)
                {
                    RdBottom.Height = new GridLength(50);
                }

                gsSplitter.IsEnabled = true;
            }
            else
            {
                // Collapsing snaps the row to MinHeight and disables the splitter so it cannot be
                // dragged open.
                RdBottom.Height = new GridLength(RdBottom.MinHeight);
                gsSplitter.IsEnabled = false;
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the bottom row at the control's height minus the minimum heights of all other
            // rows, never below its own MinHeight. Example: ActualHeight 400 with other minimums
            // of 100 and 50 gives a MaxHeight of 250.
            var visibleRowList = grid.RowDefinitions.Cast<RowDefinition>().Where(i => i != RdBottom);
            var visibleRowHeightSum = visibleRowList.Sum(i => i.MinHeight);
            RdBottom.MaxHeight = Math.Max(ucCommentView.ActualHeight - visibleRowHeightSum, RdBottom.MinHeight);
        }

        private void TcBottomTab_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            // Only reapplies the layout once the control is loaded.
            if (IsLoaded)
            {
                UpdateBottomTabVisible();
            }
        }

        private async void SbAddRelatedMail_Click(object sender, RoutedEventArgs e)
        {
            var commentVM = CommentVM;
            if (commentVM is null)
            {
                return;
            }

            // The dialog is centered on the hosting window; cancelling or closing it leaves
            // everything unchanged.
            var win = new ProjectMailSelectWindow(Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner), commentVM.ItemVM);
            var result = win.ShowDialog();
            if (result != true)
            {
                return;
            }

            // Each selected mail becomes a relation to add, paired below with an empty removal
            // list.
            var addRelatedMessageList = win.SelectedItems
                .Select(x => new ProjectCommentMessageRelation(x.Model))
                .ToList();

            await SaveRelatedMails(commentVM, addRelatedMessageList, new List<ProjectCommentMessageRelation>());
        }

        private async void PilcMailList_MailItemDoubleClick(object sender, ProjectMessageVM projectMessageVM)
        {
            var win = Window.GetWindow(this);
            await MailWindowExtensions.OpenNewWindow(win, projectMessageVM);
        }

        private async void PilcMailList_RemoveBarButtonClick(object sender, ProjectMessageVM projectMessageVM)
        {
            var commentVM = CommentVM;
            if (commentVM is null)
            {
                return;
            }

            // Removal needs the user's confirmation; declining changes nothing.
            if (!MessageUtils.Confirm(Window.GetWindow(this), "Do you want to remove the related mail?"))
            {
                return;
            }

            var removeRelatedMessageList = new List<ProjectCommentMessageRelation>();
            removeRelatedMessageList.Add(new ProjectCommentMessageRelation(projectMessageVM.Model));

            await SaveRelatedMails(commentVM, new List<ProjectCommentMessageRelation>(), removeRelatedMessageList);
        }

        private async Task SaveRelatedMails(ProjectCommentVM commentVM, List<ProjectCommentMessageRelation> addRelatedMessageList, List<ProjectCommentMessageRelation> removeRelatedMessageList)
        {
            var projectItemVM = commentVM.ItemVM;
            // The update is sent with the result of Clone, not with commentVM.Comment itself, and
            // that same object is what CommentSaved carries.
            var comment = (ProjectComment)commentVM.Comment.Clone();
            await ProjectAPIHelper.UpdateProjectCommentAsync(projectItemVM, comment, addRelatedMessageList, removeRelatedMessageList);

            // Nothing in this method updates commentVM; listeners of CommentSaved are left to
            // react to the change.
            CommentSaved?.Invoke(this, comment);
        }

        private void UcCommentView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // F5 refreshes the browser's content without reloading the view model.
                commentBrowser.Refresh();
            }
        }

        private void InitializeZoom()
        {
            // With a 1000 ms interval, the zoom label hides about one second after the last zoom
            // change.
            zoomDisplayTimer = new Timer(1000);
            zoomDisplayTimer.Elapsed += ZoomDisplayTimer_Elapsed;

            commentBrowser.ZoomFactorChanged += CommentBrowser_ZoomFactorChanged;
        }

        private void UIOption_CommentZoomChanged(object sender, double zoom)
        {
            // Only a control hosted in MainWindow follows the shared zoom setting; other windows
            // keep their own zoom.
            if (Window.GetWindow(this) is not MainWindow)
            {
                return;
            }

            ChangeBrowserZoom(zoom);
        }

        private void CommentBrowser_ZoomFactorChanged(object sender, EventArgs e)
        {
            ChangeBrowserZoom(commentBrowser.ZoomFactor);
        }

        private void ChangeBrowserZoom(double zoom)
        {
            commentBrowser.SetZoomFactor(zoom);

            // Stopping and restarting restarts the one-second countdown, so repeated changes keep
            // the label visible.
            zoomDisplayTimer.Stop();
            zoomDisplayTimer.Start();

            ZoomPanel.Visibility = Visibility.Visible;

            // The label is read back from the browser after setting it and truncated by the int
            // cast. Example: 1.25 shows "125%" and 0.999 shows "99%".
            tbZoom.Text = $"{(int)(commentBrowser.ZoomFactor * 100)}%";

            // Only MainWindow writes the zoom back to the shared UIOption setting.
            if (Window.GetWindow(this) is not MainWindow)
            {
                return;
            }

            UIOption.Instance.CommentZoom = zoom;
        }

        private void ZoomDisplayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, so hiding goes through the Dispatcher, and stopping
            // the timer makes it fire once per restart.
            Dispatcher.Invoke(() => ZoomPanel.Visibility = Visibility.Collapsed);
            zoomDisplayTimer.Stop();
        }

        private void ResetZoom()
        {
            // Goes through the same path as other zoom changes, so the label appears and, in
            // MainWindow, the shared setting is updated.
            ChangeBrowserZoom(1.0);
        }

        private void SbResetZoom_Click(object sender, RoutedEventArgs e)
        {
            ResetZoom();
        }
    }
}
