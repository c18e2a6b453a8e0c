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
        /// Whether the users let go are told that their share has ended.
        /// </summary>
        public bool ShareEndMessage { get; set; }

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
            // the message needs an explicit check.
            ShareEndMessage = Convert.ToBoolean(ceIsDelete.IsChecked);
            // Yes means unshare; ShareEndMessage only matters when the result is true.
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
