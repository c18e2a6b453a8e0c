/*
 * Hosts a web page for importing contacts from a mail account and answers that page's API calls.
 * ExecuteAsync moves each call onto the window's dispatcher, and RunInternal chooses a handler
 * from the last segment of the action path. The page first fetches candidate addresses, then posts
 * its chosen list, which is imported into contactGroupId before the window closes. close_window
 * closes without importing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.Core;
using Jaldevo.App.Windows;
using LanvaNo.Web.API;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Contacts
{
    public partial class ContactImportFromAccountWindow : ApiWindowBase
    {
        AddressBookVM AddressBookVM => (AddressBookVM)DataContext;
        protected override string WindowTitle => GetType().FullName;
        private string BuildPageUrl()
        {
            var segment = PortalSegments.Message;
            var url = "window/show/index.html";
            var appName = GetType().FullName;
            var query = new Dictionary<string, string>();
            // The page receives the theme as user_theme, Dark or Light, so it can match
            // WindowsUITheme.
            query.Add("user_theme", WindowsUITheme.IsDark ? "Dark" : "Light");
            var t = WebUriExtensions.BuildWebUri(segment, url, appName, query);
            return WebUriExtensions.BuildStandaloneWebUri(PortalApps.Message, t);
        }

        private void ContactImportFromAccountWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.FitToScreen();
        }
        public override Task<ApiResult> ExecuteAsync(ApiParams param)
        {
            // Running the handler at Background priority on the dispatcher lets it use window
            // members whatever thread called in. Unwrap turns the nested task into the handler's
            // own ApiResult task.
            return Dispatcher.InvokeAsync(
                () => RunInternal(param)
                , System.Windows.Threading.DispatcherPriority.Background).Task.Unwrap();
        }
        private async Task<ApiResult> RunInternal(ApiParams param)
        {
            // Only the text after the last slash counts, so contact/import_mail_addresses selects
            // the import handler. An action with no slash is matched whole.
            var cmd = param.Action.Split('/').Last();
            if (cmd == "get_mail_addresses")
            {
                return await GetMailAddresses();
            }
            else if (cmd == "import_mail_addresses")
            {
                return await ImportMailAddresses(param);
            }
            else if (cmd == "close_window")
            {
                return CloseWindow();
            }
            else
            {
                // An unknown command ends as a faulted task, not as a failed ApiResult.
                throw new InvalidOperationException("未知的操作命令，'" + cmd + "' 并不是有效的命令！");
            }
        }
        private async Task<ApiResult> GetMailAddresses()
        {
            var res = await MessageAPI.ContactImportFromCenter();
            return res;
        }
        private async Task<ApiResult> ImportMailAddresses(ApiParams param)
        {
            var data = param.ReadJson<MailAddressImportRequestObj>();
            var mailAddressList = data.mailAddressItemList.Select(
                    item => new MailAddress
                    {
                        Email = item.mailAddress,
                        DisplayName = item.name
                    })
                .ToList();
            // Close comes after this await, so if the import throws, the window stays open.
            await MessageAPI.ContactImportFromAccount(mailAddressList, this.contactGroupId);
            Close(false);
            return new ApiResult(true, null, "完成");
        }
        private ApiResult CloseWindow()
        {
            Close(false);
            return new ApiResult(true, null, "完成");
        }
        private void Close(bool dialogResult)
        {
            // A WPF-hosted window ends through its dialog result. Otherwise it is closed as a web
            // dialog.
            if (this.IsWpfWindow())
            {
                this.SetWpfDialogResult(dialogResult);
            }
            else
            {
                this.CloseWindowAsWebDialog();
            }
        }
    }
}
