/*
 * Serves requests from the hosted web page for the MMA manager. Most handlers turn ApiParams into
 * a typed request object with param.To. They then either await view-model work inside
 * ApiResults.RunAsync, or queue UI work through DispatcherHelper.BeginInvoke and return Ok without
 * awaiting it. A selected filter and an import-dialog flag reach the page by a two-step handshake:
 * the control stores the value and emits an event, then the page calls a consume handler that
 * reads and clears it. Some property changes on the shared MmaManagerVM instance become
 * StatusChanged events for the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Windows.Mma;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel.Mma;
using Newtonsoft.Json;
using LanvaNo.Core;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.ViewModel;
using LanvaNo.Model.Mma;
using System.Windows.Controls;
using LanvaNo.Web;

namespace LanvaNo.Controls.Mma
{    
    public partial class MmaManagerControl : BrowserControlBase,
        IMessageHost
    {
        private async Task<ApiResult> SaveToAddressBook(ApiParams param)
        {
            return await ApiResults.RunAsync(async r =>
            {
                // The request's address book name, emails and overwrite flag are forwarded, and
                // the other arguments are fixed. The target view model comes from the
                // MessageLauncher factory, not from ViewModelLocator as in ImportMmaData.
                var body = param.To<SaveAddressBookRequestObj>();
                await MmaViewModel.SaveExtractContactDataToAddressBook(
                    body.addressBookName,
                    body.emails,
                    MmaManagerVM.INFO_EMAIL_CAPTION,
                    "",
                    body.overwriteContact ? true : false,
                    null,
                    null,
                    "",
                    "",
                    MessageLauncher.ViewModelFactory.GetInstance().AddressBookVM);
            });
        }
        
        private async Task<ApiResult> OpenAisVessel(ApiParams param, IMessageHost host)
        {
            return await ApiResults.RunAsync(async r =>
            {
                // The window gets a new TonnageItem with only VesselName set from the request.
                var body = param.To<OpenAisVesselRequestObj>();
                MmaAisVesselWindow.OpenAsDialog(WindowPosition.CenterParent, new TonnageItem { VesselName = body.vesselName });
            });
        }


        private ApiResult OpenAisFilterFullMap(ApiParams param)
        {
            var body = param.To<AisFullMapRequestObj>();

            // The full map opens on the UI thread over the tab with the request's filter (no AIS
            // filter is stored, so a FilterId names none); the page gets OK before it opens.
            DispatcherHelper.BeginInvoke(() => {
                MmaAisFullMapWindow.OpenAsDialog(WindowPosition.CenterParent, body.Filter);
            }); 

            return ApiResult.Ok();
        }


        private async Task<ApiResult> OpenTonnageHistory(ApiParams param, IMessageHost host)
        {
            return await ApiResults.RunAsync(async r =>
            {
                // Same shape as OpenAisVessel: only the vessel name is carried into the
                // TonnageItem.
                var body = param.To<OpenTonnageHistoryRequestObj>();
                MmaTonnageHistoryWindow.OpenAsDialog(WindowPosition.CenterParent, new TonnageItem { VesselName = body.vesselName });
            });
        }
        

        private Task<MmaManagerVM.MmaCardData> LoadRequestedCard(ApiParams param) {
            // CardId is nullable, so a request without it makes .Value throw
            // InvalidOperationException before any card is loaded.
            var body = param.To<CardRequestObj>();

            return MmaViewModel.LoadCard(NormalizeCardType(body.CardType), body.CardId.Value);
        }

        
        private async Task<List<MmaManagerVM.MmaCardData>> LoadRequestedCards(ApiParams param)
        {
            var body = param.To<CardsRequestObj>();
            // The card type goes through NormalizeCardType first, so a ranking filter type loads
            // tonnage cards, the same as in LoadRequestedCard.
            var data = await MmaViewModel.LoadCards(NormalizeCardType(body.CardType), body.CardIds);

            return data;
        }

        private ApiResult CopyText(ApiParams param)
        {
            var body = param.To<CopyTextRequestObj>();

            // The clipboard write happens inside the queued call, so a failure there, such as a
            // null Text, cannot change the Ok already returned.
            DispatcherHelper.BeginInvoke(() => {
                Clipboard.SetText(body.Text);
            });

            return ApiResult.Ok();
        }

        private ApiResult OpenLink(ApiParams param)
        {
            var body = param.To<OpenLinkRequestObj>();

            Uri uri;
            // Only absolute http or https URLs are opened. Anything else, including a relative or
            // unparsable Url, is dropped and the page still gets Ok.
            if (Uri.TryCreate(body.Url, UriKind.Absolute, out uri)
                && ((Uri.UriSchemeHttp == uri.Scheme) || (Uri.UriSchemeHttps == uri.Scheme)))
            {
                DispatcherHelper.BeginInvoke(() =>
                {
                    try
                    {
                        WpfUtil.OpenBrowser(body.Url);
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }

            return ApiResult.Ok();
        }


        /// <summary>
        /// Null when the floating control's view model is not an MmaManagerVM; callers below dereference
        /// it without a check.
        /// </summary>
        static MmaManagerVM MmaViewModel
        {
            get { return MmaManagerVM.Instance; }
        }

        private void SubscribeAnalysis()
        {
            // The pattern match is false when MmaViewModel is null, so with no MmaManagerVM
            // nothing is subscribed and no status updates reach the page.
            if (MmaViewModel is INotifyPropertyChanged mmaHandler)
                mmaHandler.PropertyChanged += MmaVM_PropertyChanged;
        }

        private void UnsubscribeAnalysis()
        {
            // Must remove the same handler that SubscribeAnalysis added so the control stops
            // reacting once detached.
            if (MmaViewModel is INotifyPropertyChanged mmaHandler)
                mmaHandler.PropertyChanged -= MmaVM_PropertyChanged;
        }

        private void MmaVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these three property names trigger a refresh. All other changes on the view
            // model are ignored.
            if (e.PropertyName == "AnalysisResultReady" || e.PropertyName == "AnalysisFinished" || e.PropertyName == "DbRenewed")
            { 
                DispatcherHelper.BeginInvoke(RefreshMmaHandler);
            }
        }


        /// <summary>
        /// MmaFilterDialog에서 선택된 필터에 대한 정보를 전달 할 때 호출됩니다.
        /// </summary>
        public void SelectFilter(int treeId, MmaFilterType filterType)
        {
            // The tree id and the filter type's name are kept until the page calls
            // ConsumePendingFilter. The event carries no data, and a newer selection replaces an
            // unconsumed one.
            pendingFilter = new MmaFilterSelectionObj() { FilterType = filterType.ToString(), FilterId = treeId };
            EmitAsync(Events.FilterSelected, null);
        }

        private ApiResult ConsumePendingFilter(ApiParams param)
        {
            // Read-and-clear: a second call, or a call with no selection, returns Ok with null.
            var t = pendingFilter;
            pendingFilter = null;
            return ApiResult.Ok(t);
        }

        private ApiResult StartAnalysis(ApiParams param)
        {
            // The request returns Ok before the analysis starts, so the page learns of progress
            // only through the StatusChanged events raised by MmaVM_PropertyChanged.
            DispatcherHelper.BeginInvoke(async () => {
                await MmaViewModel.StartAnalysisSelectedTrees();
            });
            return ApiResult.Ok();
        }

        private ApiResult PauseAnalysis(ApiParams param)
        {
            var body = param.To<PauseAnalysisRequestObj>();
            DispatcherHelper.BeginInvoke(async () => {
                // Minutes is read from the request before queuing and passed unchanged to the view
                // model.
                await MmaViewModel.PauseAnalysisSelectedTrees(body.Minutes);
            });

            return ApiResult.Ok();
        }

        /// <summary>
        /// 구역 관리창 팝업을 그립니다.
        /// </summary>
        private ApiResult OpenAreaManager(ApiParams param, IMessageHost host)
        {
            DispatcherHelper.BeginInvoke(() => {
                // The page's host is passed on to the area manager window.
                AreaManagerWindow.ShowWindow(true, host);
            });
            return ApiResult.Ok();
        }

        private ApiResult OpenTonnageOpenHistory(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                // Unlike OpenTonnageHistory, this opens the history window with no vessel item.
                MmaTonnageHistoryWindow.OpenAsDialog(WindowPosition.CenterParent);
            });
            return ApiResult.Ok();
        }

        private ApiResult OpenMmaSettings(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(ShowMmaSettingWindow);
            return ApiResult.Ok();
        }


        private ApiResult OpenMmaHelp(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                // OpenMmaHelp and OpenRankingHelp open the same AppSettings.Help address.
                WpfUtil.OpenBrowser(Jaldevo.App.Business.AppSettings.Help);
            });
            return ApiResult.Ok();
        }

        private ApiResult OpenRankingHelp(ApiParams param)
        {
            DispatcherHelper.BeginInvoke(() => {
                WpfUtil.OpenBrowser(Jaldevo.App.Business.AppSettings.Help);
            });
            return ApiResult.Ok();
        }

        private ApiResult ImportMma(ApiParams param)
        {
            var body = param.To<ImportMmaRequestObj>();
            DispatcherHelper.BeginInvoke(async () =>
            {
                // The order of these four names must match the four flags passed to ImportMmaData.
                // ResultSet[i] answers choices[i], and "Y" means include.
                string[] choices = new[] { "MmaMailAccount", "MmaCardFilter", "MmaAisFilter", "MmaUserArea" };
                var messageResult = await choices.SelectFiles(this, body.FileName, null);

                // If the selection is cancelled or not Ok, nothing is imported.
                if (messageResult.NotOk())
                    return;

                // For example, ResultSet ["Y","N","N","Y"] imports only the mail account and user
                // area parts of the file named in the request.
                await ImportMmaData(body.FileName,
                    messageResult.ResultSet[0] == "Y",
                    messageResult.ResultSet[1] == "Y",
                    messageResult.ResultSet[2] == "Y",
                    messageResult.ResultSet[3] == "Y");
            });
            return ApiResult.Ok();
        }

        public Task CheckFirstOpen()
        {
            return ApiResults.RunAsync(async r =>
            {
                // The duplicate check is awaited before the first-open check, so the first-open
                // step always runs after it finishes.
                await MmaViewModel.CheckDBDuplicate();
                await MmaViewModel.CheckFirstOpen(this);
            });
        }


        private void AskImportMma()
        {
            // No import dialog is offered while the view model is processing.
            if (MmaViewModel.IsProcessing())
                return;

            ShowImportMmaDialog();
        }

        internal void ShowImportMmaDialog()
        {
            // The flag stays true until the page calls ConsumeShowImportMma, even if the event is
            // emitted more than once.
            pendingShowImportMma = true;
            EmitAsync(Events.ShowImportMmaDialog, null);
        }

        private ApiResult ConsumeShowImportMma(ApiParams param)
        {
            // Read-and-clear like ConsumePendingFilter. Calls after the first return false until
            // ShowImportMmaDialog sets the flag again.
            var e = pendingShowImportMma;
            pendingShowImportMma = false;
            return ApiResult.Ok(e);
        }

        private async Task ShowMmaSettingWindow()
        {
            await OpenAccountOptionsAsync();
        }


        /// <summary>Imports the chosen parts of the backup; why a file can't be read or imported is shown in a message.</summary>
        private async Task ImportMmaData(string mmaDbBackupFile, bool mailAccount, bool cardFilter, bool aisFilter, bool userArea)
        {
            try
            {
                await MmaViewModel.ImportMmaData(mmaDbBackupFile, mailAccount, cardFilter, aisFilter, userArea, ViewModelLocator.Instance.AreaManagerVM);
            }
            catch (Exception ex)
            {
                ShowHelpers.ShowError(this, ex.Message);
            }
        }

        private void RegisterMmaHandler()
        {
            Emit(Events.MmaHandlerRegistered, mmaHandler);
        }

        internal static string NormalizeCardType(string cardType)
        {
            // Only the ranking filter type is rewritten to the tonnage key. Every other value,
            // including null, is returned unchanged.
            if (cardType == MmaCardController.TonnageRankingFilterType)
                return MmaCardController.TonnageKey;
            return cardType;
        }

        private void RefreshMmaHandler()
        {
            // The status is rebuilt from mmaHandler each time, so the page receives a full
            // snapshot rather than the single property that changed.
            Emit(Events.StatusChanged, mmaHandler.BuildStatus());
        }
    }
}
