/*
 * Overrides the base browser hooks for a mail message page shown in WebView2. Init builds the page
 * URL from the deployment root, route, auth token, UI language and an optional invite query, then
 * connects on a background task. Reply, forward, delete, empty-trash and silent refresh each run
 * on the thread pool through Task.Run. The three card methods turn selected content into a cargo,
 * tc or tonnage item, save it, confirm it in a dialog and report the outcome. ExpandMessage loads
 * a message's body, members and read state before handing a response object back to the page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Api;
using LanvaNo.Message;
using LanvaNo.Types;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Message;
using LanvaNo.Windows;
using LanvaNo.Windows.Card;
using Newtonsoft.Json;

namespace LanvaNo.Controls.Mail {
  public class MailMessageBrowserControl : BrowserControlBase {
    /// <inheritdoc />
    protected override Task Init(WebView2 webView) {
      var routeUrl = mail.url;
      // For example, a route "/m" with language "en" yields DeploymentUrl +
      // "/m?token=<token>&lang=en".
      var url = Jaldevo.App.Web.JaldevoAppActionHelper.DeploymentUrl + routeUrl + "?token=" +
                JaldevoAppWeb.GetAuthToken() + "&lang=" +
                JaldevoAppWeb.Instance.CultureInfo.TwoLetterISOLanguageName;
      // The invite query is joined with "&", so it is appended as a further query parameter after
      // lang.
      if (!string.IsNullOrWhiteSpace(projectInviteUrl))
        url += "&" + projectInviteUrl;
      // The connect is awaited inside Task.Run, so the returned task finishes only once
      // ActionConnect completes.
      return Task.Run(async () => {
        await JaldevoCoreConnector.Instance.ActionConnect(url);
      });
    }

    /// <summary>
    /// The action runs on a thread-pool thread, not the dispatcher; an exception it throws faults
    /// the returned task.
    /// </summary>
    protected override Task InvokeAction(Action action) => Task.Run(() => {
      action();
      return Task.CompletedTask;
    });

    protected override RefreshObj GetRefreshObj(MessageBaseVM messageVM, RefreshData refreshData) {
      var function = JaldevoAppWeb.GetFunctionString(this, refreshData, messageVM);
      // The last argument is true only when this message is refreshData's latest message.
      return LanvaNoWeb.GetRefreshObj(this, function, messageVM, refreshData.latestMessageVM == messageVM);
    }

    protected override Task SilenceRefresh(MailPObj data) => Task.Run(() => LanvaNoConnector.Instance.MessageMailData(data));

    protected override Task ReplyMessage(MessageBaseVM messageVM) => Task.Run(() => MailHelper.MessageMailReply(this.GetDialogOwner(), messageVM, false));

    protected override Task ReplyAllMessage(MessageBaseVM messageVM) => Task.Run(() => MailHelper.MessageMailReply(this.GetDialogOwner(), messageVM, true));

    protected override Task ForwardMessage(MessageBaseVM messageVM) => Task.Run(() => MailHelper.MessageMailForward(this.GetDialogOwner(), messageVM));

    protected override Task DeleteMessage(MessageBaseVM messageVM) => Task.Run(() => MailHelper.MessageMailDelete(messageVM));

    protected override Task EmptyTrashBox(MessageBaseVM messageVM) => Task.Run(() => MailHelper.MessageMailEmpty(messageVM));

    protected override MessageResponseObj ResponseData(MessageBaseVM messageVM, MailPObj data) {
      var event_ = JaldevoAppWeb.GetFunctionString(this, data, messageVM);
      // Passes false here, where ExpandMessage passes true for the same kind of response.
      return LanvaNoWeb.GetResponseObj(this, event_, messageVM, false, LanvaNoAction.MailResponse(data));
    }

    protected override async Task AddToCargoCard(MessageBaseVM messageVM, string content) {
      var vmf = (messageVM as MessageVM).GetViewModelFactory();
      var cargo = CargoItem.Create();
      cargo.Content = content;
      cargo.SaveTime = (messageVM as MessageVM).SendTime;
      // The item is saved before the confirmation dialog opens, so the dialog edits an already
      // saved card.
      var dataObject = CargoViewModel.CreateCargoAdd(vmf, cargo, this.GetBeforeMessageType(messageVM), true);
      await dataObject.SaveAdd();
      var result = CardEditDialog.DialogComfirm(dataObject.CargoData, dataObject.CargoInfo, false, this.GetDialogOwner());
      if (result != null) {
        MainContent.OpenMessageCargoBoxSelect(this, messageVM);
        // The path line appears only when DialogResult is true and CardData is a CargoItem; the
        // title line is always added.
        Application.ShowWindowActivate(this.GetDialogOwner(), CardMessage.Instance.CargoMessage((result.DialogResult ? ("\n" + (result.CardData is CargoItem item ? item.Path : null)) : ""), "\n\n名称:" + result.CardInfo.CargoBoxTitle));
      }
    }

    protected override async Task AddToTcCard(MessageBaseVM messageVM, string content) {
      var vmf = (messageVM as MessageVM).GetViewModelFactory();
      var tc = TcItem.Create();
      tc.Content = content;
      tc.SaveTime = (messageVM as MessageVM).SendTime;
      var dataObject = TcViewModel.CreateTcAdd(vmf, tc, this.GetBeforeMessageType(messageVM), true);
      await dataObject.SaveAdd();
      // Follows the cargo flow, reading the Tc view model's CargoData and CargoInfo properties.
      var result = CardEditDialog.DialogComfirm(dataObject.CargoData, dataObject.CargoInfo, false, this.GetDialogOwner());
      if (result != null) {
        MainContent.OpenMessageCargoBoxSelect(this, messageVM);
        Application.ShowWindowActivate(this.GetDialogOwner(), CardMessage.Instance.CargoMessage((result.DialogResult ? ("\n" + (result.CardData is TcItem item ? item.Path : null)) : ""), "\n\n名称:" + result.CardInfo.CargoBoxTitle));
      }
    }

    protected override async Task AddToTonnageCard(MessageBaseVM messageVM, string content) {
      var vmf = (messageVM as MessageVM).GetViewModelFactory();
      var tonnage = TonnageItem.Create();
      tonnage.Content = content;
      tonnage.SaveTime = (messageVM as MessageVM).SendTime;
      var dataObject = TonnageViewModel.CreateTonnageAdd(vmf, tonnage, this.GetBeforeMessageType(messageVM), true);
      await dataObject.SaveAdd();
      var result = CardEditDialog.DialogComfirm(dataObject.CargoData, dataObject.CargoInfo, false, this.GetDialogOwner());
      // A null dialog result ends the method without opening the box selector or showing a
      // message.
      if (result == null)
        return;
      MainContent.OpenMessageCargoBoxSelect(this, messageVM);
      Application.ShowWindowActivate(this.GetDialogOwner(), CardMessage.Instance.CargoMessage((result.DialogResult ? ("\n" + (result.CardData is TonnageItem item ? item.Path : null)) : ""), "\n\n名称:" + result.CardInfo.CargoBoxTitle));
      // Only tonnage opens a details window after a confirmed dialog, with a view-model built from
      // the saved card.
      if (result.DialogResult) {
        var browserWindow = new BrowserWindow(CargoManage.GetCargoDetailsUrl(CargoViewModel.GetCargoDataType(result), result.CardData.SID));
        browserWindow.Owner = this.GetDialogOwner();
        browserWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var vm1 = dataObject.GetViewModelFactory();
        var vm2 = CargoViewModelFactory.Create(vm1, result.CardData);
        browserWindow.DataContext = vm2;
        // ShowDialog blocks until the details window closes.
        browserWindow.ShowDialog();
      }
    }

    protected override async Task<ApiResult> ExpandMessage(string param) {
      // Copied to a local so every later step uses the same refresh data across the awaits.
      var refreshData = this.currentData;
      if (refreshData == null)
        return ApiResult.Success(null);
      var messageVM = this.GetMessageVM(param);
      if (messageVM == null)
        return ApiResult.Success(null);
      // The body is loaded first; members and the read mark are then loaded together.
      await refreshData.WhenAll(MailHelper.LoadMailBody(messageVM, true));
      await refreshData.WhenAll(MailHelper.LoadMembers(messageVM), MailHelper.MarkAsRead(messageVM));
      // Checked only after loading finishes, so a refresh that can no longer proceed gets no
      // response object.
      if (!refreshData.CanRefresh)
        return ApiResult.Success(null);
      var function = JaldevoAppWeb.GetFunctionString(this, refreshData, messageVM);
      return ApiResult.Success(LanvaNoWeb.GetResponseObj(this, function, messageVM, true, LanvaNoAction.MailResponse(refreshData)));
    }
  }
}
