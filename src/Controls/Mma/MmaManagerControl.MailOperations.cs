/*
 * Handles mail-pane requests for the MMA manager control and opens related windows and modules.
 * OnOperateMails splits a '|'-delimited parameter and routes the first segment to one of six
 * actions. Most of those actions call the view model, then reload the list through Init, and some
 * also refresh one card by guid. GetSurpportedMailOperate offers only the two import actions to
 * the pane. The remaining methods find the owning window, then either show a modal dialog owned by
 * it or open another application module and invoke a named function with a guid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Types.Card;
using Jaldevo.Core.ToolControl;
using DevExpress.Xpf.Core;
using LanvaNo.Types.Card.Tonnage;
using DevExpress.Mvvm.Native;
using LanvaNo.Core;
using MailDetailModel;
using LanvaNo.Controls.MailDetail;
using MailDetailModel.Action;
using Newtonsoft.Json;
using Jaldevo.App.Services;
using Jaldevo.Mma.ModelCore;

namespace LanvaNo.Controls.Mma
{
    /// <summary>
    /// 卡片管理中的船货代理
    /// </summary>
    public partial class MmaManagerControl : IMailOperateHandler
    {
        #region IMailOperateHandler

        //邮件操作请求
        public void OnOperateMails(in Mail mail, string parameter, IExpandPaneHost host)
        {
            // Segment 0 is the action name; for UpDateMma and SelectMma, segment 1 is the card
            // guid, so "UpDateMma|abc" refreshes card abc and those two cases need a second
            // segment to be present. Action names that match no case fall through and do nothing.
            string[] paramDatas = parameter.Split('|');
            switch (paramDatas[0])
            {
                case ExpandPaneActionType.UpDateMma:
                    UpdateMmaData(paramDatas[1]);
                    break;
                case ExpandPaneActionType.ModifyMma:
                    ModifyMma(GetHostWindow(host));
                    break;
                case ExpandPaneActionType.CreateMma:
                    CreateMmaByMail(GetHostWindow(host));
                    break;
                case ExpandPaneActionType.ImportModifyMma:
                    OpenModifyMmaByMail();
                    break;
                case ExpandPaneActionType.ImportCreateMma:
                    ImportCreateMmaByMail(GetHostWindow(host));
                    break;
                case ExpandPaneActionType.SelectMma:
                    SelectMma(paramDatas[1]);
                    break;
            }
        }

        //邮件操作支持的功能
        public IEnumerable<MailDetailAction> GetSurpportedMailOperate()
        {
            // Only these two actions are offered to the mail pane; the other cases in
            // OnOperateMails run only when a parameter naming them arrives.
            yield return new MailDetailAction(ExpandPaneActionType.ImportModifyMma, new ImageBrushIconSource("Cards/踢船"), "导入修改");
            yield return new MailDetailAction(ExpandPaneActionType.ImportCreateMma, new ImageBrushIconSource("Cards/踢船"), "稍后创建");
        }

        /// <summary>
        /// 获取管理界面窗口
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private static System.Windows.Window GetHostWindow(IExpandPaneHost host)
        {
            // A host that is itself a window is used as is; otherwise the window is looked up from
            // the host as a DependencyObject, and Window.GetWindow yields null when the host is
            // not inside one.
            return host is System.Windows.Window w ? w : System.Windows.Window.GetWindow(host.As<DependencyObject>());
        }

        /// <summary>
        /// 获取控件所在窗口
        /// </summary>
        /// <returns></returns>
        private System.Windows.Window GetHostWindow()
        {
            return System.Windows.Window.GetWindow(this);
        }

        /// <summary>
        /// 创建向导
        /// </summary>
        private void ModifyMma(Window window)
        {
            Types.TemplateLib.MmaTypes mmaType = MmaManagerVM.JudgeMMAType(window, cardSetList);
            // The dialog gets the card value from GetMmaVM and the type judged from the window and
            // cardSetList, and is owned by the host window so it stays modal over it.
            ModifyMmaBoardWindow modifyMmaBoardWindow = new ModifyMmaBoardWindow(GetMmaVM(), mmaType) { Owner = window };
            // Only a true dialog result triggers the reload and card refresh; any other outcome
            // leaves the list as it was.
            if (modifyMmaBoardWindow.ShowDialog() == true)
            {
                // Init is async void, so it returns at its first await, and the refresh of the
                // edited card by guid starts before the reload has finished.
                Init();
                UpdateMmaData(modifyMmaBoardWindow.MmaVM.MmaGuid);
            }
        }

        /// <summary>
        /// 创建向导
        /// </summary>
        private async void CreateMmaByMail(Window window)
        {
            var result = await MmaManagerVM.CreateMmaByMail(mails, window);
            // A null result means nothing to refresh; otherwise ApiData is turned into the guid
            // for UpdateMmaData, and a null ApiData passes null on.
            if (result != null)
            {
                Init();
                UpdateMmaData(result.ApiData?.ToString());
            }
        }

        /// <summary>
        /// 稍后创建
        /// </summary>
        private async void ImportCreateMmaByMail(Window window)
        {
            await MmaManagerVM.ImportCreateMmaByMail(mails);
            // Unlike the other actions, the list is reloaded whatever the import returned.
            Init();
        }

        #endregion IMailOperateHandler

        #region 打开相对应的界面

        /// <summary>
        /// 查看邮件
        /// </summary>
        /// <param name="guid"></param>
        public void OpenMailWindow(string guid)
        {
            // The module is opened relative to this control's window, then its named function is
            // invoked with the guid; the cast throws InvalidCastException if the running
            // application is not this App type.
            System.Windows.Window win = GetHostWindow();
            ((App)System.Windows.Application.Current).OpenModule("邮件管理", win).InvokeFunction("MailMessage", "FlashMail", guid);
        }

        /// <summary>
        /// 建船
        /// </summary>
        public void OpenCreateQuote(string guid)
        {
            System.Windows.Window win = GetHostWindow();
            ((App)System.Windows.Application.Current).OpenModule("业务卡片", win).InvokeFunction("Quote", "UpdateQuoteData", guid);
        }

        /// <summary>
        /// 预约测量吨位
        /// </summary>
        public void OpenMatsSurvey(string guid)
        {
            System.Windows.Window win = GetHostWindow();
            ((App)System.Windows.Application.Current).OpenModule("业务卡片", win).InvokeFunction("MatsSurvey", "UpdateMatsSurveyData", guid);
        }

        /// <summary>
        /// 查看邮件吨位
        /// </summary>
        public void OpenMsTonnageSurvey()
        {
            // Shows the tonnageCard field's data in a modal dialog owned by this control's window;
            // the next method follows the same pattern with another dialog.
            QueryMsTonnageSurveyWindow queryMsTonnageSurveyWindow = new QueryMsTonnageSurveyWindow(tonnageCard) { Owner = GetHostWindow() };
            queryMsTonnageSurveyWindow.ShowDialog();
        }

        /// <summary>
        /// 打开箱损证明吨位
        /// </summary>
        public void OpenContainerDamageMmaByTonnage()
        {
            ContainerDamageMmaWindow containerDamageMmaWindow = new ContainerDamageMmaWindow(tonnageCard) { Owner = GetHostWindow() };
            containerDamageMmaWindow.ShowDialog();
        }
        #endregion 

        #region 滚动消息框
 
        /// <summary>
        /// 跳转到指定url
        /// </summary>
        /// <param name="uri"></param>
        public void JumpUrl(string uri)
        {
            // Only absolute http or https addresses are launched; relative strings, other schemes
            // and unparseable input are ignored without any message.
            if (Uri.TryCreate(uri, UriKind.Absolute, out Uri target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
            {
                // AbsoluteUri is the parsed, normalized form, so that string rather than the raw
                // input reaches Process.Start.
                System.Diagnostics.Process.Start(target.AbsoluteUri);
            }
        }

        /// <summary>
        /// 切换滚动消息
        /// </summary>
        /// <param name="pauseTime"></param>
        public void SwitchScrollBoard(string pauseTime)
        {
            ScrollBoard scrollBoard = ScrollBoard.GetMsg();
            scrollBoard.PauseTime((int)Math.Floor(Convert.ToDouble(pauseTime)));
        }

        /// <summary>
        /// 打开动态筛选窗口
        /// </summary>
        public void OpenDynamicfilterhWindow(FilterVM filter)
        {
            // The filter view model is handed to the dialog as given, and the call blocks until
            // the dialog closes.
            DynamicFilterWindow queryMsTonnageSurveyWindow = new DynamicFilterWindow(filter) { Owner = GetHostWindow() };
            queryMsTonnageSurveyWindow.ShowDialog();
        }
         
        #endregion
    }
}
