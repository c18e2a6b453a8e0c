using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ical.Net;
using Jaldevo.App.Web;
using Jaldevo.Core;
using LanvaNo.Core.Common;
using LanvaNo.Model.Mma.LocalModel;
using LanvaNo.Types;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel.Mma;
using Newtonsoft.Json;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.ViewInjection;
using System.Net.Http;
using LanvaNo.Core;
using LanvaNo.Web.Apps.Mail;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Model.Common;
using LanvaNo.ViewModel;
using LanvaNo.Model.Mma;
using LanvaNo.Data.Types;
using Jaldevo.Seal.Web.Specification.Work;
using LanvaNo.Core.XtraGridExtensions;
using System.Web;
using LanvaNo.Web.Email;
using System.Windows.Controls;
using Jaldevo.Seal.Core;
using static LanvaNo.Core.Common.XtraGridUtils;
using DevExpress.Data.Filtering;
using LanvaNo.Web;
using DevExpress.Xpf.Grid;
using static LanvaNo.ViewModel.Mma.MmaVM;
using MarkerStyle = LanvaNo.ViewModel.AlarmGridViewVM.MarkerStyle;
using LanvaNo.Controls.Mma.Filters;
using MarkerRoundness = LanvaNo.ViewModel.AlarmGridViewVM.MarkerRoundness;
using DevExpress.Xpf.Core;
using LanvaNo.Model.Security.LocalModel;
using LanvaNo.Core.Extensions;
using LanvaNo.Core.Models;
using LanvaNo.Utils;

namespace LanvaNo.Controls.Mma
{    
    public partial class MmaManagerControl : BrowserControlBase,
        IMessageHost
    {
        private async Task<ApiResult> SaveToAddressBook(ApiParams param)
        {
            return await ApiResults.RunAsync(async r =>
            {
                var body = param.body.Get<SaveAddressBookRequestObj>();
                // overwriteContact picks between overwriting and keeping an existing contact; the
                // remaining optional arguments are left empty or null.
                await MmaViewModel.SaveExtractContactDataToAddressBook(
                    body.addressBookName,
                    body.emails,
                    MmaVM.INFO_EMAIL_CAPTION,
                    "",
                    body.overwriteContact ? true : false,
                    null,
                    null,
                    "",
                    "",
                    host,
                    xpoSessionProvider.GetNestedSession(),
                    bizSecurity);
            });
        }
        
        private async Task<ApiResult> OpenAisVessel(ApiParams param, IMessageHost host)
        {
            return await ApiResults.RunAsync(async r =>
            {
                var body = param.body.Get<OpenAisVesselRequestObj>();
                MmaVM.OpenAisVessel(host, body.mmsi, body.vesselName, body.lastArea, body.lastPosition, body.lastPositionTime);
            });
        }


        private ApiResult OpenAisFilterFullMap(ApiParams param)
        {
            var body = param.body.Get<AisFullMapRequestObj>();

            // Both values are assigned together on the UI thread; the page gets OK before they are
            // applied.
            DispatcherHelper.BeginInvoke(() => {
                MmaVM.MmaManager.AisArrFilterFullMap = body.aisFullMapFilterData;
                MmaVM.MmaManager.SelectedAisPeriodIndex = body.SelectedAisPeriodIndex;
            }); 

            return ApiResults.OK();
        }


        private async Task<ApiResult> OpenTonnageHistory(ApiParams param, IMessageHost host)
        {
            return await ApiResults.RunAsync(async r =>
            {
                var body = param.body.Get<OpenTonnageHistoryRequestObj>();
                MmaVM.OpenTonnageHistory(host, body.mmsi, body.vesselName); 
            });
        }
        

        private Task<MmaManagerVM.MmaCardData> LoadRequestedCard(ApiParams param) {
            var body = param.body.Get<CardRequestObj>();

            // id is read with .Value, so a request without an id throws InvalidOperationException.
            return MmaViewModel.LoadCard(body.GetCardType(), body.id.Value);
        }

        
        private async Task<List<MmaManagerVM.MmaCardData>> LoadRequestedCards(ApiParams param)
        {
            var body = param.body.Get<CardsRequestObj>();
            var data = await MmaViewModel.LoadCards(body.cardType, body.ids);

            return data;
        }

        private ApiResult CopyText(ApiParams param)
        {
            var body = param.body.Get<CopyTextRequestObj>();

            DispatcherHelper.BeginInvoke(() => {
                XtraGridUtils.CopyToClipboard(body);
            });

            return ApiResults.OK();
        }

        private ApiResult OpenLink(ApiParams param)
        {
            var body = param.body.Get<OpenLinkRequestObj>();

            Uri uri;
            // Only absolute http and https links are opened; any other scheme or a malformed URL
            // is silently dropped, yet the page still gets OK.
            if (Uri.TryCreate(body.linkUrl, UriKind.Absolute, out uri)
                && ((Uri.UriSchemeHttp == uri.Scheme) || (Uri.UriSchemeHttps == uri.Scheme)))
            {
                // Opening the browser is marshalled to the UI thread and any exception it throws
                // is swallowed there, so the page never learns the link failed.
                DispatcherHelper.BeginInvoke(() =>
                {
                    try
                    {
                        WpfUtil.OpenBrowser(body.linkUrl);
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }

            return ApiResults.OK();
        }


        /// <summary>
        /// Null when the floating control's view model is not an MmaVM; callers below dereference
        /// it without a check.
        /// </summary>
        static MmaVM MmaViewModel
        {
            get { return FloatingControl.ControlViewModel as MmaVM; }
        }

        /// <summary>
        /// Subscribing twice attaches the handler twice, so each change would be emitted twice
        /// until a matching number of unsubscribes.
        /// </summary>
        private void SubscribeAnalysis()
        {
            if (MmaViewModel is INotifyPropertyChanged mmaHandler)
                mmaHandler.PropertyChanged += MmaVM_PropertyChanged;
        }

        private void UnsubscribeAnalysis()
        {
            if (MmaViewModel is INotifyPropertyChanged mmaHandler)
                mmaHandler.PropertyChanged -= MmaVM_PropertyChanged;
        }

        private void MmaVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these three property names are forwarded to the page; all other changes on the
            // view model are ignored.
            if (e.PropertyName == "AnalysisResultReady" || e.PropertyName == "AnalysisFinished" || e.PropertyName == "DbRenewed")
            { 
                // The emit is queued onto the UI thread because PropertyChanged may be raised from
                // another thread.
                DispatcherHelper.BeginInvoke(() =>
                {
                    Emit(MmaVM_1_6_Measure.Events.MmaHandler_PropChanged, mmaHandler);
                });
            }
        }


        /// <summary>
        /// MmaFilterDialog에서 선택된 필터에 대한 정보를 전달 할 때 호출됩니다.
        /// </summary>
        public void SelectFilter(int treeId, MmaFilterType filterType)
        {
            // Only one pending filter is held; a second selection before the page consumes it
            // replaces the first.
            pendingFilter = new MmaFilterSelectionObj() { filterType = filterType.ToString(), treeId = treeId };
            // The event carries no data: the page is expected to call back and fetch the selection
            // through ConsumePendingFilter.
            EmitAsync(Events.FilterSelected, null);
        }

        /// <summary>
        /// Read-and-clear: the first call returns the pending selection, later calls return null
        /// until SelectFilter runs again.
        /// </summary>
        private ApiResult ConsumePendingFilter(ApiParams param)
        {
            var t = pendingFilter;
            pendingFilter = null;
            return ApiResults.OK(t);
        }

        private ApiResult StartAnalysis(ApiParams param)
        {
            // The call returns OK as soon as the work is queued, so the result does not say
            // whether the analysis actually started.
            DispatcherHelper.BeginInvoke(async () => {
                await MmaViewModel.StartAnalysisSelectedTrees();
            });
            return ApiResults.OK();
        }

        private ApiResult PauseAnalysis(ApiParams param)
        {
            var body = param.body.Get<PauseAnalysisRequestObj>();
            DispatcherHelper.BeginInvoke(async () => {
                // A null pauseTime is passed on as null; otherwise the span is truncated to whole
                // minutes, so 90 seconds becomes 1 and 59 seconds becomes 0.
                await MmaViewModel.PauseAnalysisSelectedTrees(body.pauseTime is null ? (int?)null : (int)body.pauseTime.Value.TotalMinutes);
            });

            return ApiResults.OK();
        }

        /// <summary>
        /// 구역 관리창 팝업을 그립니다.
        /// </summary>
        private ApiResult OpenAreaManager(ApiParams param, IMessageHost host)
        {
            DispatcherHelper.BeginInvoke(() => {
                AreaManagerWindow.ShowWindow(true, host);
            });
            return ApiResults.OK();
        }

        private ApiResult OpenTonnageOpenHistory(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                TonnageHistoryWindow.ShowWindow();
            });
            return ApiResults.OK();
        }

        private ApiResult OpenMmaSettings(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(ShowMmaSettingWindow);
            return ApiResults.OK();
        }


        private ApiResult OpenMmaHelp(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                WpfUtil.OpenBrowser(SealUserConfig.Instance.ConfigObj.HelpUrl_MMA);
            });
            return ApiResults.OK();
        }

        private ApiResult OpenRankingHelp(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                WpfUtil.OpenBrowser(SealUserConfig.Instance.ConfigObj.HelpUrl_RankingSystem);
            });
            return ApiResults.OK();
        }

        private ApiResult ImportMma(ApiParams param)
        {
            var body = param.body.Get<ImportMmaRequestObj>();
            DispatcherHelper.BeginInvoke(async () =>
            {
                // The order of these choices fixes the meaning of ResultSet indexes 0 to 3 below;
                // reordering one list without the other swaps what gets imported.
                string[] choices = new[] { "MmaMailAccount", "MmaCardFilter", "MmaAisFilter", "MmaUserArea" };
                var messageResult = await choices.SelectFiles(this, body.fileName, null);

                // A cancelled or failed selection ends the import without touching any data.
                if (messageResult.NotOk())
                    return;

                // Each flag is true only when its choice came back as "Y".
                ImportMmaData(
                    messageResult.ResultSet[0] == "Y",
                    messageResult.ResultSet[1] == "Y",
                    messageResult.ResultSet[2] == "Y",
                    messageResult.ResultSet[3] == "Y");
            });
            return ApiResults.OK();
        }

        public Task CheckFirstOpen()
        {
            return ApiResults.RunAsync(async r =>
            {
                // The duplicate check is awaited before the first-open check, so the latter runs
                // only after it.
                await MmaViewModel.CheckDBDuplicate();
                await MmaViewModel.CheckFirstOpen(this);
            });
        }


        private void AskImportMma()
        {
            // Import is not offered while the view model reports it is processing.
            if (MmaViewModel.IsProcessing())
                return;

            MmaManagerCommon.ShowImportModal(this); 
        }

        private void ShowImportMmaDialog()
        {
            pendingShowImportMma = true;
            EmitAsync(Events.ShowImportMmaDialog, null);
        }

        /// <summary>
        /// Same read-and-clear handshake as the pending filter: true is returned once per
        /// ShowImportMmaDialog call.
        /// </summary>
        private ApiResult ConsumeShowImportMma(ApiParams param)
        {
            var e = pendingShowImportMma;
            pendingShowImportMma = false;
            return ApiResults.OK(e);
        }

        private async Task ShowMmaSettingWindow()
        {
            await MmaSettingWindow.ShowDialogWindow(host: this);
        }


        private async Task ImportMmaData(bool mailAccount, bool cardFilter, bool aisFilter, bool userArea)
        {
            // The wait runs before BatchMma is cleared and before the import starts, so the import
            // follows the delay.
            await MmaManagerCommon.WaitSecond(SealOt.MmaSecond, "MMA 데이터 업로드 중입니다. \n잠시만 기다려주세요."); 
            
            SealOt.BatchMma = false; 

            await MmaViewModel.ImportMmaData(mmaDbBackupFile: null, mailAccount, cardFilter, aisFilter, userArea);
        }

        private void RegisterMmaHandler()
        {
            Emit(Events.MmaHandlerRegistered, mmaHandler);
        }

        internal static string NormalizeCardType(string cardType)
        {
            // The alias card type is treated as the default type; every other value passes through
            // unchanged, including null.
            if (cardType == MmaCardTypes.Alias)
                return MmaCardTypes.Default;
            return cardType;
        }

        private void RefreshMmaHandler()
        {
            Emit(MmaVM_1_6_Measure.Events.MmaHandler_PropChanged, mmaHandler);
        }
    }
}
