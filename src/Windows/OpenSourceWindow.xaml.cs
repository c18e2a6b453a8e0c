/*
 * Code-behind for a window listing open-source components. Escape closes it, and ordinary
 * hyperlinks are passed to OpenLink. License links use their URI text as the name of an embedded
 * resource, copy that resource's text into a .txt file in the temp folder, and pass that file path
 * to OpenLink.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Windows
{
    /// <summary>
    /// OpenSourceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenSourceWindow : BaseWindow
    {
        public OpenSourceWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 閉じる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BwOpenSource_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #region リンク先処理
        //各リンクの処理

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            //リンクを開く
            var link = e.Uri + "";
            // The link is the URI's text form, built by concatenating with "", and is opened
            // unchanged.
            OpenLink(link);
            e.Handled = true;
        }

        private void LicenseFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {

            // The URI text is used directly as a resource name. For example, X reads resource
            // LanvaNo.License.X and writes <temp>\X.txt.
            var rName = e.Uri + "";

            ////ライセンスファイル
            string licenseText = GetLicenseText(rName);

            string fileName = rName + ".txt";
            string filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);

            Common.FileIO.WriteAllText(filePath, licenseText);

            OpenLink(filePath);

            e.Handled = true;

        }

        private string GetLicenseText(string resourceName)
        {
            // If no resource has this name, the stream is null and the StreamReader constructor
            // throws, so no file is written.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"LanvaNo.License.{resourceName}"))
            using (var streamReader = new System.IO.StreamReader(stream))
                return streamReader.ReadToEnd();
        }
        #endregion

    }
}
