using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.Apps.Contacts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Jaldevo.Core
{
    /// <summary>The address book control's helpers: page addresses, messages to the page, the UI thread, processes and logs.</summary>
    public static class Util
    {
        /// <summary>The program's folder, where its local pages are.</summary>
        public static readonly string UrlHost_AppDomain = new Uri(AppContext.BaseDirectory).AbsoluteUri;

        public static string GetUri(string host, string relativeUrl) => new Uri(new Uri(host), relativeUrl).AbsoluteUri;

        public static void AddKeyValue(Dictionary<string, string> values, string key, string value) => values[key] = value;

        /// <summary>The two-letter language name of the culture ("en", "zh", "ko"); empty for the invariant culture.</summary>
        public static string GetLanguageName(CultureInfo culture)
            => culture == null || culture.Equals(CultureInfo.InvariantCulture) ? string.Empty : culture.TwoLetterISOLanguageName;

        /// <summary>The message that asks the page to reload what the handler shows.</summary>
        public static object CreateMessage(string handler) => new { Handler = handler };

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>Sends the page a message: its name and its data.</summary>
        public static void SendMessage(BrowserControlBase control, string message, object data)
            => Invoke(() => control.PostMessage(JsonConvert.SerializeObject(new { message, data })));

        public static ApiResult GetEmptyApiResult() => ApiResult.Success();

        public static void Log(string handler, string method) => Trace.TraceInformation("{0}: {1}", handler, method);

        public static string DoubleQuotes(string text) => "\"" + text + "\"";

        public static void OpenProcess(string fileName, string arguments, bool useShell)
            => Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = useShell });

        /// <summary>Opens the address in the user's browser; a relative address is a page in the program's folder.</summary>
        public static void OpenUri(string uri) => OpenProcess(GetUri(UrlHost_AppDomain, uri), string.Empty, true);

        /// <summary>Starts the work without waiting for it; a failure goes to the error log.</summary>
        public static async void FireAndForget(Func<Task> work) => await TryCatchAwaitException(work);

        /// <summary>Awaits the work; a failure goes to the error log instead of the caller.</summary>
        public static async Task TryCatchAwaitException(Func<Task> work)
        {
            try
            {
                await work();
            }
            catch (Exception ex)
            {
                ErrorLog.Logger.Error(ex, work.Method.Name);
            }
        }

        /// <summary>The mail accounts of the program for the window, the default account first.</summary>
        public static IEnumerable<MailAccountVM> GetMailAccounts(Window owner) => MessageClientVM.GetDefaultMailAccount(owner);

        /// <summary>Where a dialog opens: over its owner's bounds, or centred on the screen.</summary>
        public static WindowPosition CreateDialogOwner(Window owner, WindowStartupLocation location) => owner.ToWindowPosition(location);

        /// <summary>The contact's name, or its e-mail address when it has none.</summary>
        public static string GetFullName(Contact contact) => string.IsNullOrWhiteSpace(contact.Name) ? contact.Pid : contact.Name;
    }
}
