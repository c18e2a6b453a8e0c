/*
 * Answers the page's request to import addresses from a mail account: it reads the folder and
 * account name from the request body, loads that folder's group, and then opens the import dialog
 * for the matching account on the UI thread.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using Jaldevo.Core;
using LanvaNo.Core;
using LanvaNo.Types;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.Apps.Contacts;
using LanvaNo.Windows.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MsWindow = System.Windows.Window;

namespace LanvaNo.Controls.Contacts
{
    public partial class AddressBookControl
    {
        private async Task<ApiResult> ImportFromAccount(ApiParams param)
        {
            var body = RequestBinder.FromJson<ImportExportRequestObj>(param.Body);
            await AddressBookVM.LoadGroupAsync(body.folderId);
            Util.Invoke(() =>
            {
                var mailAccounts = Util.GetMailAccounts(Window.GetWindow(this));
                // An account matches only when its address equals the request's account name
                // exactly; with no match, nothing opens.
                var account = mailAccounts.FirstOrDefault(vm => vm.MailAccount.EmailAddress == body.accountName);
                if (account == null)
                {
                    return;
                }
                var dialog = new ContactImportFromAccountWindow(account, body.folderId, Util.CreateDialogOwner(Window.GetWindow(this), WindowStartupLocation.CenterOwner));
                // Util.Invoke waits for the action, so the reply is sent only after the dialog
                // closes.
                dialog.ShowDialog();
            });
            // The page gets this same empty success whether or not an account matched.
            return Util.GetEmptyApiResult();
        }
    }
}
