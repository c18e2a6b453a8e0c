/*
 * Drives the MMA card list through its view model: Init loads the list, and each create, modify or
 * import method awaits one MmaManagerVM call, then reloads through Init when that call returns a
 * non-null ApiResult. Methods that edit an existing card also refresh that card by guid afterward
 * with UpdateMmaData, which itself reloads again on success. Most entry points are async void, so
 * callers cannot await them and their exceptions do not reach the caller. The two OpenModify
 * methods return Task instead.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Windows;
using System.Windows.Documents;
using LanvaNo.Controls.MailDetail;
using DevExpress.Xpf.Core;
using Jaldevo.Core.ToolControl;
using Jaldevo.Mma.ModelCore;
using Jaldevo.App.Services;
using Jaldevo.App.Web;
using DevExpress.Utils;
using Jaldevo.Seal.Services;

namespace LanvaNo.Controls.Mma
{
    /// <summary>
    /// 推送卡片管理控件
    /// </summary>
    public partial class MmaManagerControl : UserControl, IMailDetailExpandPane
    {
        #region 初始化
        /// <summary>
        /// 初始化推送卡片管理
        /// </summary>
        public async void Init()
        {
            // The view model receives a check for a signed-in current user plus the AskImportMma
            // and ShowMmaSettingWindow callbacks, which it can invoke while loading.
            await MmaManagerVM.InitAsync(() => JaldevoApp.CurrentUser != null, AskImportMma, ShowMmaSettingWindow);
        }

        /// <summary>
        /// 更新推送卡片
        /// </summary>
        /// <param name="param"></param>
        public async void UpdateMmaData(string param)
        {
            // Only the guid is set on the MmaVM that is sent; for example, "abc" asks ModifyMma
            // for card abc, and a non-null result reloads the list.
            Jaldevo.App.Web.ApiResult result = await MmaManagerVM.ModifyMma(new MmaVM { MmaGuid = param });
            if (result != null)
            {
                Init();
            }
        }

        /// <summary>
        /// 选中卡片
        /// </summary>
        /// <param name="param"></param>
        public void SelectMma(string param)
        {
            MmaManagerVM.SelectMmaCard(param);
        }

        /// <summary>
        /// 导入修改船货代理基础数据
        /// </summary>
        public async void ImportModifyMmaByCardSet()
        {
            var result = await MmaManagerVM.ImportModifyMmaByCardSet(cardSetList);
            if (result != null)
            {
                Init();
            }
        }

        /// <summary>
        /// 导入修改船货代理邮件
        /// </summary>
        public async void ImportModifyMmaByMail()
        {
            var result = await MmaManagerVM.ImportModifyMmaByMail(mails);
            if (result != null)
            {
                Init();
            }
        }

        /// <summary>
        /// 创建船货代理基础数据数据
        /// </summary>
        public async void CreateMmaByCardSet()
        {
            var result = await MmaManagerVM.CreateMmaByCardSet(cardSetList);
            if (result != null)
            {
                Init();
            }
        }

        /// <summary>
        /// 创建船货代理基础数据数据
        /// </summary>
        public async void CreateMmaByCard()
        {
            var result = await MmaManagerVM.CreateMmaByCard(cardSetList);
            if (result != null)
            {
                Init();
            }
        }

        /// <summary>
        /// 选择卡片
        /// </summary>
        /// <param name="host"></param>
        public void SelectMmaCard(IExpandPaneHost host)
        {
            // With no resolvable window, the null-conditional stops the chain and nothing opens;
            // otherwise the selected card is wrapped in a one-item list for the module's function.
            GetHostWindow(host)?.ForgeUseApp().OpenModule("业务卡片").InvokeFunction("PushMma", "SelectAll", new List<ICardItem> { MmaManagerVM.SelectedMmaCard });
        }

        /// <summary>
        /// 修改船货代理基础数据
        /// </summary>
        public async Task OpenModifyMmaByCardSet()
        {
            ApiResult result;
            // The card value is taken before the awaited call so its MmaGuid is still at hand for
            // the refresh after the list is reloaded.
            MmaVM selectMmaCard = GetMmaVM();
            result = await MmaManagerVM.ModifyMmaByCardSet(cardSetList, selectMmaCard);
            if (result != null)
            {
                Init();
                UpdateMmaData(selectMmaCard.MmaGuid);
            }
        }

        /// <summary>
        /// 修改船货代理基础数据
        /// </summary>
        public async Task OpenModifyMmaByMail()
        {
            ApiResult result;
            MmaVM selectMmaCard = GetMmaVM();
            result = await MmaManagerVM.ModifyMmaByMail(mails, selectMmaCard);
            if (result != null)
            {
                Init();
                UpdateMmaData(selectMmaCard.MmaGuid);
            }
        }

        /// <summary>
        /// 获取当前船货代理基础数据信息
        /// </summary>
        /// <returns></returns>
        private MmaVM GetMmaVM()
        {
            // Reads the CurrentMma of the first active mail, so at least one active mail must
            // exist before any modify path runs.
            MmaVM vmCopy = MmaManagerVM.ActiveMails[0].CurrentMma.CloneMma();
            
              return vmCopy ;
        }

        #endregion 初始化
    }
}
