/*
 * Shows the background task list in one static window that ShowWindow toggles: a visible window
 * whose list is empty is closed, and otherwise a fresh window replaces it. The view model comes
 * from a factory and becomes the DataContext. The status-bar checkbox follows the ShowInStatusBar
 * value. A failed row can show its exception details, and a succeeded row shows its result message
 * on double-click.
 */
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.BackgroundTask;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace LanvaNo.Windows.BackgroundTask
{
    /// <summary>
    /// BackgroundTaskerManagerWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BackgroundTaskManagerWindow : BaseWindow
    {
        #region Member Fields
        private const string ShowInStatusBarKey = "ShowInStatusBar";
        /// <summary>
        /// Holds the most recently created window; ShowWindow and CloseWindow both act on it.
        /// </summary>
        private static BackgroundTaskManagerWindow window;

        private readonly BackgroundTaskManagerVM viewModel;
        #endregion
        #region Constructors
        BackgroundTaskManagerWindow()
        {
            InitializeComponent();

            this.DataContext = viewModel = MessageLauncher.ViewModelFactory.GetBackgroundTaskManagerVM();
            // The checkbox starts from the current ShowInStatusBar value.
            this.ceShowInStatusBar.IsChecked = ShowInStatusBar;
            // Takes Width and Height after InitializeComponent has applied them.
            this.DefaultSize = new Size(Width, Height);
        }
        #endregion
        #region Methods
        public static void ShowWindow(Window owner)
        {
            // Nothing opens while the main window is hidden.
            if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
                return;

            var alreadyVisible = window?.IsVisible;
            // When already shown, an empty task list closes the window and ends the call;
            // otherwise the window is hidden and then replaced below.
            if (alreadyVisible == true)
            {
                if (window.viewModel.IsEmpty)
                {
                    window.Close();
                    return;
                }
                window.Hide();
            }

            // Every call that gets past the toggle creates a new window with a new view model; any
            // earlier instance is closed, not reused.
            if (window?.IsLoaded == true)
                window.Close();
            window = new BackgroundTaskManagerWindow() { Owner = owner };
            window.Show();
        }
        public static void CloseWindow()
        {
            var isLoaded = window?.IsLoaded;
            if (isLoaded == true)
                window.Hide();
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ClearCanceledTasks();
            // Canceled tasks are removed from the view model before the window hides.
            this.Hide(false);
        }
        private void CeShowInStatusBar_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Comparing the old and new values means Hide(true) runs only on a switch from off to
            // on; unchecking, or staying checked, does nothing.
            var alreadyVisible = ShowInStatusBar;
            ShowInStatusBar = ceShowInStatusBar.IsChecked == true;
            var isNowVisible = ceShowInStatusBar.IsChecked == true;
            if (isNowVisible && !alreadyVisible)
                this.Hide(true);
        }
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.FitToScreen();
        }
        private void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            var row = gcTaskList.GetFocusedRow() as IBackgroundTaskVM;
            if (row == null)
                return;

            // Other statuses do nothing.
            if (row.Status == BackgroundTaskStatus.Fail)
                row.ShowEmailException();
        }
        #endregion
        #region Eventhandlers
        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var row = gcTaskList.GetRow(e.HitInfo.RowHandle) as IBackgroundTaskVM;
            // A double-click that does not resolve to a task row returns without action.
            if (row == null)
                return;

            // Only succeeded tasks show their result message.
            if (row.Status == BackgroundTaskStatus.Success)
                MessageDialog.Show(row.ResultMessage, this, MessageDialogType.Info, "Hành động", Orientation.Horizontal);
        }

        #endregion
    }
}
