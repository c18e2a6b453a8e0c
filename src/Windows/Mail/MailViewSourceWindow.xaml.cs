/*
 * Shows the raw source of a mail message in a text box and lets the user save it as an HTML or XML
 * file, copy it, select all of it, toggle word wrap or close the window. The constructor sets the
 * owner, keeps the message view model and fills the text box, and each toolbar handler then works
 * on that text box's current content.
 */
using DevExpress.Xpf.Bars;
using Microsoft.Win32;
using LanvaNo.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailViewSourceWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailViewSourceWindow
    {
        private MessageBaseVM messageVM;

        public MailViewSourceWindow(string rawData, MessageBaseVM messageVM, Window owner)
        {
            InitializeComponent();
            {
                this.Owner = owner;
                this.messageVM = messageVM;
                // Save and copy read the text box rather than rawData, so any edits made in the
                // box are what gets written or copied.
                this.gteMailContents.Text = rawData;
                this.Size = new Size(this.Width, this.Height);
            }
        }

        private void BwViewSource_KeyDown(object sender, KeyEventArgs e) => App.Helper.ExtensionHelper.KeyEventHandler(sender, e, this);

        private void BbiSaveAs_ItemClick(object sender, ItemClickEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Filter = "Html files (*.html)|*.html|XML files (*.xml)|*.xml",
                FileName = String.Empty
            };
            // ShowDialog returns a nullable bool, so only an explicit confirmation proceeds;
            // cancelling writes nothing.
            if (saveFileDialog.ShowDialog() == true)
            {   // 파일 저장
                try
                {
                    File.WriteAllText(saveFileDialog.FileName, this.gteMailContents.Text);
                }
                catch (Exception exc)
                {
                    // A write failure is rethrown with the localized prefix and the inner
                    // exception kept, so neither notice below is shown.
                    throw new Exception(Message.Properties.Resources.ErrorOccuredWhileSavingFIle + exc.Message, exc);
                }
                this.MessageBoxShowInformation(Message.Properties.Resources.DataSavedSuccessfullyForPath, saveFileDialog.FileName);

                // The alert shows only the folder, e.g. C:\Docs for C:\Docs\mail.html.
                var resultPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                var message = resultPath;
                Jaldevo.App.Helper.MessageCore.Alert(Message.Properties.Resources.Notice, message);
            }
        }

        private void BbiExit_ItemClick(object sender, ItemClickEventArgs e) => this.DialogResult = true;

        private void BbiCopy_ItemClick(object sender, ItemClickEventArgs e) => Clipboard.SetText(this.gteMailContents.Text);

        private void BbiSelectAll_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.gteMailContents.SelectAll();
            this.gteMailContents.Focus();
        }

        private void BciWordWrap_ItemClick(object sender, ItemClickEventArgs e)
        {
            // IsChecked is a nullable bool, so a null state takes the no-wrap branch; while
            // wrapping, the horizontal scroll bar is disabled because lines never exceed the
            // width.
            if (this.bciWordWrap.IsChecked == true)
            {
                this.gteMailContents.TextWrapping = TextWrapping.Wrap;
                this.gteMailContents.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                this.gteMailContents.TextWrapping = TextWrapping.NoWrap;
                this.gteMailContents.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private void BwViewSource_SizeChanged(object sender, SizeChangedEventArgs e) => this.SetWindowFormSize();
    }
}
