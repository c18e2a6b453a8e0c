/*
 * Handles the toolbar and button actions of the mail list and viewer: applying a label, deleting,
 * refreshing, opening and copying messages. Each handler reads the current selection from milcList
 * and passes it to the mail window or to helper methods of this class.
 */
using DevExpress.Data;
using DevExpress.Xpf.Bars;
using Jaldevo.App.Helpers;
using Ical.Net.CalendarComponents;
using Microsoft.Web.WebView2.Core;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    public partial class MailListAndViewerControl : UserControl
    {
        private async void ApplyLabelButtonClick(object sender, ItemClickEventArgs e)
        {
            // Clicks from anything other than a BarButtonItem whose Tag holds a MailLabel are
            // ignored.
            if (!(e.Item is BarButtonItem buttonItem)) return;
            if (!(buttonItem.Tag is MailLabel label)) return;

            await MailWindow().ApplyLabel(milcList.GetSelectedMessages(), label);
        }

        private async Task<bool> MessageList_OnDeleteMessages(List<MailMessageVM> items, Window window)
        {

            // An empty selection shows a notice and returns false, so the caller knows nothing was
            // deleted.
            if (!items.Any())
            {
                MessageBoxService.ShowMessage(window, "Es wurde keine E-Mail ausgewählt.");

                return false;
            }


            var selectedAccount = SelectedAccount() as MailAccountVM;
            var currentFolder = selectedAccount == null ? null : selectedAccount.CurrentFolder();
            // The folder name chooses the second argument to DeleteMessages. INBOX (after the user
            // confirms) and Trash pass false. Other folders pass true, as does the case with no
            // mail account or no current folder.
            if (currentFolder != null)
            {
                if (currentFolder.Name == "INBOX")
                {
                    // If the user declines, the method returns false before anything is deleted.
                    if (!MessageBoxService.ShowQuestion(window, "Sollen alle E-Mails in den Archiv-Ordner verschoben werden?"))
                    {
                        return false;
                    }

                    await DeleteMessages(items, false);
                }
                else if (currentFolder.Name == "Trash")
                {
                    await DeleteMessages(items, false);
                }
                else
                {
                    await DeleteMessages(items, true);
                }
            }
            else
            {
                await DeleteMessages(items, true);
            }

            return true;
        }

        private async void RefreshMailButtonClick(object sender, RoutedEventArgs e)
        {
            await RefreshMail();
        }

        private async void OpenFirstMessageClick(object sender, RoutedEventArgs e)
        {
            // Only the first selected message is opened; with no selection nothing happens.
            var message = milcList.GetSelectedMessages().FirstOrDefault();
            if (message == null) return;

            await MailWindow().OpenMessage(message);
        }

        private async void CopyToFolderButtonClick(object sender, RoutedEventArgs e)
        {
            await MailWindow().CopyMessagesToFolder(SelectedAccount(), milcList.GetSelectedMessages(), true);
        }
    }
}
