/*
 * Shows a card item in a window whose content is a local web page, and answers commands that the
 * page sends back. The page address doubles as the window key. ExecuteAsync routes each command
 * string to a handler, and those handlers do their window work through InvokeOnUIThread.
 */
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace LanvaNo.Windows.Card;

public partial class CardViewWindow : ApiWindowBase
{
    /// <summary>
    /// The key is rebuilt on each read, so it follows the current endpoint and work mode at that
    /// moment.
    /// </summary>
    protected override string WindowKey => BuildPageUrl();

    private string BuildPageUrl()
    {
        var endpoint = EndpointManager.CurrentEndpoint;
        var serverEndpointId = this.ToUniqueIdString();

        var queryParams = new Dictionary<string, string>();
        queryParams.Add(MessageConstants.LocalServerDeviceKeyParam, LanvaNoEnvironment.IsMailWorkMode ? MessageConstants.LocalServerMailWorkDeviceKey : MessageConstants.LocalServerCardDeviceKey);
        queryParams.Add(MessageConstants.LocalServerCardItemIdParam, HttpUtility.UrlEncode(item.Id.ToString()));
        queryParams.Add(MessageConstants.LocalServerWindowIdParam, serverEndpointId);
        var queryString = JaldevoAppConstants.MakePageQueryString(queryParams);

        // The view page of the program's pages folder; the window's id rides in the query.
        var url = $"{PageAddress.Folder}{endpoint}/view.html?{queryString}";
        return url;
    }

    public static void OpenWithItem(ICardItem item, CardMailInfo? mailInfo = null, Window? owner = null)
    {
        // The window is shown modeless, so this returns without waiting for it to close.
        new CardViewWindow(item, mailInfo, owner).Show();
    }

    public override Task<ApiResult> ExecuteAsync(ApiParams param)
    {
        // Any command not matched below ends at the NotSupportedException.
        var cmd = param.GetValue<string>(VmValueKeys.ApiCommand);

        // Print and mark-handled go to the same print handler with the shown item; the page
        // cannot tell them apart by result.
        if (cmd is CardViewWindowCommands.PrintCard or CardViewWindowCommands.MarkMailHandled)
            return Task.FromResult(cardHandler.OnPrintCard(item));
        else if (cmd is CardViewWindowCommands.OpenMailSource)
            return Task.FromResult(OpenMailSource(param));
        else if (cmd is CardViewWindowCommands.CopyToCardManager)
            return Task.FromResult(CopyToCardManager(param));
        else if (cmd is CardViewWindowCommands.CloseViewWindow)
            return Task.FromResult(CloseViewWindow(param));

        // The method is not async, so this throws straight to the caller instead of returning a
        // faulted task.
        throw new NotSupportedException();
    }

    private ApiResult CopyToCardManager(ApiParams param)
    {
        UIHelper.InvokeOnUIThread(() =>
        {
            // The owner is read before this window closes, so the edit dialog gets this view's
            // owner.
            var owner = OwnerWindow;
            CardEditWindow.OpenWithItemAsDialog(item, mailInfo, false, owner);
            // This view closes only after OpenWithItemAsDialog returns, and the success result
            // below says nothing about the dialog's outcome.
            WindowHelper.Close(this);
        });

        return ApiResult.Success();
    }

    /// <summary>The mail tab selects the mail that the card came from.</summary>
    private ApiResult OpenMailSource(ApiParams param)
    {
        // The task from ShowMailAsync is discarded, so a failure there never reaches the page's
        // result.
        UIHelper.InvokeOnUIThread(() => _ = ((MainWindow)Application.Current.MainWindow).ShowMailAsync(mailInfo));

        return ApiResult.Success();
    }

    private ApiResult CloseViewWindow(ApiParams param)
    {
        UIHelper.InvokeOnUIThread(() =>
        {
            WindowHelper.Close(this);
        });

        return ApiResult.Success();
    }
}
