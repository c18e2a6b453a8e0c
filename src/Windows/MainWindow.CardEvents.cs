/*
 * Handles main window events: a communicator network error that rebuilds the window, card actions
 * that wrap their event data in a helper object and hand one of its methods to RunCardTaskAsync,
 * vessel changes, and notification buttons routed by their tag.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Xpf.Core;
using JaldevoApp;
using Jaldevo.App.Windows;
using Jaldevo.Core.Chat.Class;
using Jaldevo.Core.Common.Class;
using Jaldevo.Core.Custom.Class;
using LanvaNo.Controls.Mma;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel;
using static Jaldevo.Core.Common.Class.CommonUtils;
using static Jaldevo.Core.Communication.Utils.Helpers;
using static Jaldevo.Core.Configuration.ConfigClient;
namespace LanvaNo.Windows;
/// <summary>
/// 메인 윈도우
/// </summary>
public partial class MainWindow: BaseWindow, IComponentConnector, IStyleConnector
{
    /// <summary>
    /// McsCommunicator 오류 이벤트를 UI 스레드에서 안전하게 처리합니다.
    /// </summary>
    private async void McsCommunicatorManager_OnCommunicatorErrorByThread(object sender, (int type, string message) e)
    {
        if(e.type == (int)COMM_STATUS.CS_ERR_NET_ERROR)
        {
            // The handler unsubscribes itself first, so further network errors do not reach it
            // from this subscription while the window is being reinitialized.
            CommManager.OnCommunicatorError -= McsCommunicatorManager_OnCommunicatorErrorByThread;
            // InvokeAsync with a Task result yields a task of a task, and Unwrap makes the await
            // last until InitializeAsync itself finishes, not just until the dispatcher has
            // started it.
            try
            {
                // UI 스레드에서 처리하도록 Dispatcher 사용
                await Dispatcher.InvokeAsync<Task>(this.InitializeAsync).Task.Unwrap();
            }
            catch(Exception ex)
            {
                // This is an async void handler, so an exception that escaped here would have no
                // caller to observe it; it is logged instead.
                ClientErrorLog.WriteError(ex.Message, ClientErrorLog.ErrorLevel.ERROR, ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// 카드 전달 버튼 이벤트
    /// </summary>
    private async void OnForwardButtonClick(object sender, (CardMailInfo, ICardItem) e)
    {
        // The closure holds the event tuple and this window, so RunCardTaskAsync receives a method
        // that needs no arguments. The handlers below follow the same pattern.
        CardItemClosure closure = new CardItemClosure();
        closure.cardInfo = e;
        closure.window = this;
        await this.RunCardTaskAsync(closure.ExecuteCardItem);
    }

    /// <summary>
    /// 카드 메일 보기 이벤트
    /// </summary>
    private async void OnShowMail(object sender, (CardMailInfo, ICardItem) e)
    {
        CardItemInvoker invoker = new CardItemInvoker();
        invoker.cardInfo = e;
        invoker.window = this;
        await this.RunCardTaskAsync(invoker.ExecuteCardMail);
    }

    /// <summary>
    /// 카드 회신 버튼 이벤트
    /// </summary>
    private async void OnReplyButtonClick(object sender, (CardMailInfo, ICardItem) e)
    {
        CardContactInvoker invoker = new CardContactInvoker();
        invoker.cardInfo = e;
        invoker.window = this;
        await this.RunCardTaskAsync(invoker.ExecuteCardMailItem);
    }

    /// <summary>
    /// 카드 연락처 이벤트
    /// </summary>
    private async void OnCardContactInfo(object sender, (CardMailInfo, CardContactInfo, ICardItem) e)
    {
        CardContactClosure closure = new CardContactClosure();
        closure.cardContactInfo = e;
        closure.window = this;
        await this.RunCardTaskAsync(closure.ExecuteCardContact);
    }

    /// <summary>
    /// 신규 선박 이벤트
    /// </summary>
    private async void OnNewVessel(object sender, (TonnageItem, bool) e)
    {
        // The tuple is split into the tonnage item and its flag.
        await this.HandleTonnageChangeAsync(sender, e.Item1, e.Item2);
    }

    /// <summary>
    /// 알림 버튼 클릭 이벤트
    /// </summary>
    private async void OnNotificationButtonClick(object sender, RoutedEventArgs e)
    {
        // Calls arriving off the UI thread are ignored.
        if (!this.CheckAccess())
            return;

        if (!(sender is SimpleButton button))
            return;

        string tag = (string)button.Tag;
        // Tags are compared with localized string resources in a set order: mail first, then
        // project, then an MMA filter name.
        if (tag == StringResourceLoader.GetString(25977))
        {
            // The mail opens only when the notification value is a string ID; otherwise nothing
            // happens.
            if (button.DataContext is CustomNotificationVM mailNotification && mailNotification.Value is string mailId)
                this.viewModel.MailVM.ShowMail(mailId);
            return;
        }

        if (tag == StringResourceLoader.GetString(25958))
        {
            if (button.DataContext is CustomNotificationVM projectNotification && projectNotification.Value is int projectId)
                await this.viewModel.PortalProject.OpenProjectAsync(projectId);
            return;
        }

        // A tag that maps to no filter type yields null, and the click is ignored.
        MmaFilterType? filterType = tag.ToMmaFilterType();
        if (!filterType.HasValue)
            return;

        if (!(button.DataContext is CustomNotificationVM mmaNotification) || !(mmaNotification.Value is int count))
            return;

        // The notification value is passed as the count.
        await this.MailAnalyzer.StartAsync(filterType.Value, count);

        // The manager is notified only when the analyzer tab currently hosts an MmaManagerControl.
        if (this.TiMailAnalyzer.Content is MmaManagerControl manager)
            manager.Notify(StringResourceLoader.GetString(25892), null);
    }
}
