/*
 * Runs an IMAP connection test for one mail account and shows the text it returns. The account is
 * fixed when the dialog is built. Test sends it, with the trimmed command box text, to
 * OptionVM.TestConnectionAsync while a wait indicator is shown. Toolbar buttons carry a command as
 * their string content: one kind copies it to the clipboard, the other puts it in the command box
 * and focuses it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.Business.Mail;
using LanvaNo.Types;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows
{
    /// <summary>
    /// ImapConnectionTestWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class ImapConnectionTestWindow : BaseWindow
    {
        private readonly MailAccount account;

        public ImapConnectionTestWindow(MailAccount mailAccount)
        {
            InitializeComponent();

            account = mailAccount;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            gteParam.Text = "";
            gteResult.Text = "";
        }

        private async void TestButton_Click(object sender, RoutedEventArgs e)
        {
            WaitIndicator.DeferedVisibility = true;
            gteResult.Text = "Wait: Loading...";

            try
            {
                // The finally below hides the wait indicator even when this call throws.
                var result = await LanvaNo.ViewModel.OptionVM.TestConnectionAsync(account, gteParam.Text.Trim());
                // A null or empty result shows "No", so the result box is never left blank.
                gteResult.Text = string.IsNullOrEmpty(result) ? "No" : result;
            }
            finally
            {
                WaitIndicator.DeferedVisibility = false;
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var sb = sender as SimpleButton;
            if (sb != null)
            {
                var content = sb.Content as string;
                if (content != null)
                {
                    Clipboard.SetDataObject(content);
                }
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a SimpleButton whose content is a string is acted on; any other sender is
            // ignored.
            var sb = sender as SimpleButton;
            if (sb != null)
            {
                var content = sb.Content as string;
                if (content != null)
                {
                    gteParam.Text = content;
                    SetCommandFromToolbarToElement(sender, e);
                }
            }
        }

        /// <summary>Puts the focus in the command box that a toolbar button filled.</summary>
        private void SetCommandFromToolbarToElement(object sender, RoutedEventArgs e)
        {
            gteParam.Focus();
        }
    }
}
