using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mail;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

public partial class EmailApiEndpoint
{
    /// <summary>Runs the handler's method that the request's action names (SendEmail); another action is refused.</summary>
    private static Task<ApiResult> ApiRunner(EmailApiEndpoint endpoint, ApiParams param)
    {
        var method = typeof(EmailApiEndpoint).GetMethod(param.Action ?? "", BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(ApiParams) });
        if (method == null || method.ReturnType != typeof(Task<ApiResult>))
            throw new NotSupportedException(param.Action);
        return (Task<ApiResult>)method.Invoke(endpoint, new object[] { param });
    }
}

/// <summary>Reads a request's parameters by name.</summary>
public static class EmailApiParamsExtensions
{
    /// <summary>The named parameter as text (an object or list as its JSON); "" when the request has none.</summary>
    public static string Get(this ApiParams param, string name)
    {
        var value = (param.Data as JObject)?[name];
        return value == null ? "" : value is JValue ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
    }
}

/// <summary>The page's mail: each message goes out through the compose view model's send path.</summary>
public static class Helpers
{
    /// <summary>Set by a test run to send every page message to one test address.</summary>
    public static bool IsTest { get; set; }

    /// <summary>
    /// Sends the HTML text to the address from the default sender account, as the send window
    /// would, and keeps it in that account's Sent folder.
    /// </summary>
    public static void SendEmail(string address, string htmlContent)
    {
        Task.Run(async () =>
        {
            var compose = new MailSendVM(MessageClientVM.GetDefaultMailAccount(null).ToList(), null);
            if (compose.SenderAccount != null && compose.SenderAccount.GetFolder(LanvaNo.Types.Mail.MailFolderType.Sent) == null)
                await compose.SenderAccount.LoadFoldersAsync();
            MailSendVM.AddAddresses(compose.MailTo, address);
            compose.HtmlContent = htmlContent;
            await compose.SendMailAsync();
        }).GetAwaiter().GetResult();
    }
}
