/*
 * Modal progress dialog for backing up one project. The constructor wraps the given project item
 * in a ProjectBackupVM and sets it as DataContext. The backup starts once the content first
 * renders, and closing the window while the view model reports Executing asks it to cancel.
 */
using DevExpress.Xpf.Bars;
using Jaldevo.App.Windows;
using LanvaNo.Common;
using LanvaNo.ViewModel.Project;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LanvaNo.Windows
{
    /// <summary>
    /// ProjectBackupProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProjectBackupProgressWindow : BaseWindow
    {

        #region プロパティ
        // プロジェクト内アイテムのVM
        public ProjectBackupVM ViewModel
        {
            // This cast is valid only after the constructor has assigned the ProjectBackupVM.
            get { return (ProjectBackupVM)this.DataContext; }
        }
        #endregion

        public ProjectBackupProgressWindow(ProjectItemVM projectItemVM)
        {
            InitializeComponent();
            this.DataContext = new ProjectBackupVM(projectItemVM);
        }

        /// <summary>
        /// 初期表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            // The backup starts after the first render so the window is already visible while it
            // runs. Because this is an async void handler, exceptions are not returned to any
            // caller.
            await this.ViewModel.ExecuteAsync();
        }

        /// <summary>
        /// ｷｬﾝｾﾙﾎﾞﾀﾝクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult closes a window shown with ShowDialog, which raises Closing
            // below.
            this.DialogResult = false;
        }

        /// <summary>
        /// OKﾎﾞﾀﾝクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// 閉じる前の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.ViewModel.Executing)
            {
                // Closing is not cancelled here, so the window still closes after asking the view
                // model to stop.
                this.ViewModel.Cancel();
            }


        }
    }
}
