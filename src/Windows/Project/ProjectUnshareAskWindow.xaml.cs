using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using System;
using System.Windows;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// ProjectUnshareAskWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class ProjectUnshareAskWindow : BaseWindow
    {
        #region [Properties]

        /// <summary>
        /// Silinsin mi?
        /// </summary>
        public bool IsDelete { get; set; }

        #endregion [Properties]

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="windowPosition"></param>
        public ProjectUnshareAskWindow(WindowPosition windowPosition)
        {
            InitializeComponent();

            this.SetWindowPosition(windowPosition);
        }

        /// <summary>
        /// Evet butonu Clicked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Convert.ToBoolean turns a null (indeterminate or unset) check state into false, so
            // deletion needs an explicit check.
            IsDelete = Convert.ToBoolean(ceIsDelete.IsChecked);
            // Yes means unshare; IsDelete only matters when the result is true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Hayır butonu Clicked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNo_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
