/*
 * Handles requests from the WebView2-hosted page. Each handler reads a typed body from ApiParams,
 * hands UI work to the dispatcher or starts a fire-and-forget task, and usually returns
 * ApiResult.Ok before that work finishes. Two values are passed back to the page with a
 * push-then-pull handshake. The native side stores pendingFilter or pendingShowImportMma, sends a
 * bodiless notice through SendToAll, and the page then calls the matching Consume handler, which
 * returns the value and clears it. While subscribed, changes to the analysis state on the shared
 * MmaVM re-send mmaHandler to every page.
 */
using DevExpress.Mvvm.UI;
using Jaldevo.App.Services;
using Jaldevo.App.Web;
using LanvaNo.Controls.Mail;
using LanvaNo.Messaging;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Common;
using LanvaNo.ViewModel.Message;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Card;
using LanvaNo.Web.Apps.Member;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Web.Apps.Projects;
using LanvaNo.Windows;
using Jaldevo.WebView2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : JaldevoUserControl, IWebView2App
    {
        #region Requests

        async Task <ApiResult> SaveToAddressBook (ApiParams param)
        {
            return new ApiResult(null);
        }

        async Task<ApiResult> OpenAisVessel (ApiParams param, IWebView2App host)
        {
            // The same request body is read under two types: Date and TargetType come from
            // AisVesselRequestObj here, and CardType and CardId from CardRequestObj inside
            // LoadRequestedCard.
            var body = param.GetBody<AisVesselRequestObj>();

            var data = await this.LoadRequestedCard(param);

            // The card is loaded off the dispatcher, and only the clearing and the dialog run on
            // the UI thread.
            await App.RunDispatcherAsync(async () =>
            {
                // Position and overlay records are emptied before the dialog opens, so it does not
                // start with rows left from an earlier load of this card data.
                data.PositionCard.FullRecord.Clear();
                data.PositionCard.ResetRowCountOnLoadCompleted = true;
                data.OverlayCard.FullRecord.Clear();

                var result = await AisVesselDialog.Show(host,
                    mmaData : data,
                    date : body.Date,
                    targetType : body.TargetType
                    );
            });
            
            return new ApiResult();
        }

        /// <summary>
        /// Full AIS 맵 필터 전달만 (화면으로 이동은 다른 핸들러 사용)
        /// </summary>
        ApiResult OpenAisFilterFullMap(ApiParams param)
        {
            var body = param.GetBody<AisFullMapRequestObj>();

            // Nothing navigates here. The filter goes through the messenger under the
            // page-supplied string token, so only recipients registered with that exact token
            // receive it.
            var filter = new MmaEventFilter();
            filter.SetFilter(body.FilterItems);

            WithUiDispatcher(() =>
                WeakReferenceMessenger.Default.Send(
                    new MmaFilterMessage(filter), 
                    new StringToken(body.MessageToken)));

            return ApiResult.Ok;
        }

        async Task<ApiResult> OpenTonnageHistory(ApiParams param, IWebView2App host)
        {
            var body = param.GetBody<TonnageRequestObj>();

            // Same pattern as OpenAisVessel: the card is loaded first, then the dialog is shown
            // through the dispatcher with the card and the requested date.
            var data = await this.LoadRequestedCard(param);

            await App.RunDispatcherAsync(async () =>
            {
                var result = await TonnageHistoryDialog.Show(host,
                    mmaData: data,
                    date: body.Date);
            });

            return new ApiResult();
        }

        Task<MmaManagerVM.MmaCardData> LoadRequestedCard(ApiParams param)
        {
            var body = param.GetBody<CardRequestObj>();
            var viewModel = this.ViewModel;
            // CardId is nullable, and .Value throws InvalidOperationException when the page sends
            // no id.
            return viewModel.LoadCard(body.CardType, body.CardId.Value);
        }

        Task<List<MmaManagerVM.MmaCardData>> LoadRequestedCards(ApiParams param)
        {
            var body = param.GetBody<CardsRequestObj>();
            // The id list is passed as received, so the page decides which cards are loaded and in
            // what order.
            return this.ViewModel.LoadCards(body.CardType, body.CardIds);
        }
        #endregion Requests

        #region Statics

        /// <summary>
        /// The view model is resolved through Project.Instance on every access rather than cached,
        /// so subscribe and unsubscribe act on whichever instance is current at that moment.
        /// </summary>
        static MmaVM MmaViewModel => Project.Instance.App.MyMmaVM;

        #endregion Statics

        #region Analysis

        void SubscribeAnalysis()
        {
            // The pattern match skips subscribing when the view model does not implement
            // INotifyPropertyChanged.
            if (MmaViewModel is INotifyPropertyChanged notify)
                notify.PropertyChanged += MmaVM_PropertyChanged;
        }

        void UnsubscribeAnalysis()
        {
            if (MmaViewModel is INotifyPropertyChanged notify)
                notify.PropertyChanged -= MmaVM_PropertyChanged;
        }

        void MmaVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three analysis-state properties trigger a push, and each one re-sends the
            // whole mmaHandler to all pages on the UI thread.
            if (e.PropertyName is nameof(MmaViewModel.IsAnalysing) ||
                e.PropertyName is nameof(MmaViewModel.IsAnalysingPaused) ||
                e.PropertyName is nameof(MmaViewModel.ReanalysisSession))
            {
                WithUiDispatcher(() => 
                this.SendToAll("mmaHandler", this.mmaHandler));
            }
        }


        #endregion Analysis

        /// <summary>
        /// 다른 앱에서 Filter Full Map 요청 시
        /// </summary>
        public void SelectFilter(int treeId, MmaFilterType filterType)
        {
            // The filter is stored rather than sent. FilterType carries the enum member's name, so
            // MmaFilterType.X becomes "X".
            var self = this;
            var filter = new MmaFilterSelectionObj();
            filter.FilterType = filterType.ToString ();
            filter.TreeId = treeId;
            self.pendingFilter = filter;
            self.SendToAll("showMmaFilter");  // Empty Body
        }

        ApiResult ConsumePendingFilter(ApiParams param)
        {
            // This is a read-once handoff. A second call returns ApiResult(null) until
            // SelectFilter runs again, and a second SelectFilter before the page consumes the
            // first one overwrites it.
            var filter = pendingFilter;
            pendingFilter = null;
            return new ApiResult(filter);
        }

        ApiResult StartAnalysis(ApiParams param)
        {
            // 동기화 실행
            App.RunFireAndForgetTask(async () =>
            {
                await MmaViewModel.SynchrnoizeDb(true);
            });
            return ApiResult.Ok;
        }

        ApiResult PauseAnalysis(ApiParams param)
        {
            var body = param.GetBody<PauseAnalysisRequestObj>();
            // Null Minutes gives a null PauseTime, while Minutes = 30 gives TimeSpan 00:30:00.
            TimeSpan? pauseTime = 
                body.Minutes == null ? 
                (TimeSpan?)null : 
                TimeSpan.FromMinutes (body.Minutes.Value);
            WithUiDispatcher(() =>
            {
                var viewmodel = MmaViewModel;
                // PauseTime is assigned before IsAnalysingPaused, so it is already in place when
                // the paused change is raised and mmaHandler is pushed to the pages.
                viewmodel.PauseTime = pauseTime;
                viewmodel.IsAnalysingPaused = true;
            });
            return ApiResult.Ok;
        }

        ApiResult OpenAreaManager(ApiParams param, IWebView2App host)
        {
            WithUiDispatcher
            (() => MmaAreaManagerDialog.Show(host));

            return ApiResult.Ok;
        }

        #region TonnageOpen

        ApiResult OpenTonnageOpenHistory(ApiParams param)
        {
            WithUiDispatcher(() =>
            {
                var window = new TonnageHistoryReadOnlyWindow();
                // The window is owned by and centred on the control's window. Show is modeless, so
                // the dispatched work does not wait for the window to close.
                window.Owner = Window.GetWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                window.Show();
            });

            return ApiResult.Ok;
        }


        #endregion TonnageOpen

        #region Document

        ApiResult OpenMmaSettings(ApiParams param)
        {
            App.RunFireAndForgetTask(this.ShowMmaSettingWindow);

            return ApiResult.Ok;
        }

        ApiResult OpenMmaHelp(ApiParams param)
        {
            // Both help links share the manual page, and the ranking link only adds a fragment
            // anchor to it.
            WithUiDispatcher(() => UrlHelper.ExecuteLink(
                HelpService.GetHelpDocumentUri($"{App.HelpTopPath}/UserManual_MMA/" +
                "Maritime_Management_Assistant_Overview")));

            return ApiResult.Ok;
        }

        ApiResult OpenRankingHelp(ApiParams param)
        {
            WithUiDispatcher(() => UrlHelper.ExecuteLink(
                HelpService.GetHelpDocumentUri($"{App.HelpTopPath}/UserManual_MMA/" +
                "Maritime_Management_Assistant_Overview#ranking-list-sorting-criteria")));

            return ApiResult.Ok;
        }

        ApiResult OpenLink(ApiParams param)
        {
            var body = param.GetBody<OpenLinkRequestObj>();
            // Only absolute http or https links are opened. Relative strings or other schemes are
            // dropped silently, and Ok is returned either way.
            if (Uri.TryCreate(body.Link, UriKind.Absolute, out var uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    WithUiDispatcher(() => UrlHelper.OpenLinkInBrowser(uri));
                }
            }
            return ApiResult.Ok;
        }

        /// <summary>
        /// 텍스트 클립 보드 복사
        /// </summary>
        ApiResult CopyText(ApiParams param)
        {
            var body = param.GetBody<CopyTextRequestObj>();
            // Clipboard access is marshalled to the UI thread like the other UI calls in these
            // handlers.
            WithUiDispatcher(() => Clipboard.SetText(body.Text));
            return ApiResult.Ok;
        }
        #endregion Document

        #region ImportMma

        /// <summary>
        /// WebView 에서 명령을 전달 받아서 메시지를 띄우고 처리후 결과 반환
        /// </summary>
        ApiResult ImportMma(ApiParams param)
        {
            var body = param.GetBody<ImportMmaRequestObj>();

            // Ok is returned before the import work runs, and every outcome is reported to the
            // user through dialogs, not through the result.
            App.RunFireAndForgetTask(async () =>
            {
                var page = WebViewPage.Get(this);
                var metadata = await MmaService.GetMetaData(page);

                // When the versions do not match, a warning is shown and the import stops with no
                // data loaded.
                if (metadata.VersionAccord == false)
                {
                    var diag = MmaDialog.Create(MmaLocalize.MmaUpdateReqTitle,
                        MmaLocalize.MmaUpdateReqMessage,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    Project.Instance.App.OpenMainContainerDialog(diag);

                    return;
                }

                var result = metadata.ImportResult;

                // There are three exclusive outcomes: an updated MMA shows a notice and resets
                // local data; an old project still present shows only an in-progress message;
                // otherwise the data is loaded.
                if (result.IsMmaUpdated)
                {
                    Project.Instance.OpenDialog(MmaDialog.Create(MmaLocalize.MmaUpdateReqTitle,
                        MmaDialogMessage.MmaUpdateMessage(),
                        MessageBoxButton.OK, MessageBoxImage.Information));
                    MmaViewModel.ResetLocalData(false);
                }
                else if (result.OldProjectExist == true)
                {
                    Project.Instance.OpenDialog(MmaDialog.Create(MmaLocalize.MmaImportTitle,
                        MmaLocalize.MmaInProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information));
                }
                else
                {
                    // The pages are told to show the import UI before loading starts.
                    this.ShowImportMmaDialog();

                    // These options load without saving, limit loading to the tables the page
                    // reported as invalid, ignore table versions and use the given backup file.
                    var importParam = new MmaLoadParam(MmaViewModel);
                    importParam.IsSaveMode = false;
                    importParam.TableNames = body.InvalidTables;
                    importParam.IgnoreTableVersion = true;
                    importParam.BackupFile = body.BackupFilePath;

                    // With existing data, the settings JSON is fetched first so that LoadMmaParam
                    // can apply it to importParam before loading from BranchPath. Without existing
                    // data, a null path is passed.
                    if (result.MmaDataExist == true)
                    {
                        await result.GetSettingsJsonAsync();

                        result.LoadMmaParam(importParam);
                        await MmaViewModel.LoadData(result.BranchPath, importParam);
                    }
                    else
                    {
                        await MmaViewModel.LoadData(null, importParam);
                    }
                }
            });

            return ApiResult.Ok;
        }

        #endregion ImportMma

        void AskImportMma()
        {
            // The import UI is requested only when CanInvoke reports true for "showImportMmaMsg".
            if(this.CanInvoke("showImportMmaMsg") == true)
            {
                this.ShowImportMmaDialog();
            }
        }

        #region ImportMma ShowDialog

        /// <summary>
        /// 웹 뷰를 통해  ImportMma 함수를 실행할 수 있도록 함
        /// </summary>
        void ShowImportMmaDialog()
        {
            // The flag is set before the notice is sent, so it is already true when the page calls
            // ConsumeShowImportMma.
            pendingShowImportMma = true;
            this.SendToAll("showImportMma");
        }

        ApiResult ConsumeShowImportMma(ApiParams param)
        {
            // This works like ConsumePendingFilter: true is returned once after
            // ShowImportMmaDialog, and false afterwards.
            var value = pendingShowImportMma;
            pendingShowImportMma = false;
            return new ApiResult (value);
        }

        #endregion ImportMma ShowDialog

        async Task ShowMmaSettingWindow()
        {
            await Project.Instance.RunShowSettingWindowAsync();
        }

        #region CheckFirstOpen

        public Task CheckFirstOpen()
        {
            return  Task.CompletedTask;
        }

        #endregion CheckFirstOpen

        #region ImportMma ShowDialog

        async Task ImportMmaData(bool mailAccount, bool cardFilter, bool aisFilter, bool userArea)
        {
            var body = new LoadTablesRequestObj();
            body.TableNames = new System.Collections.Generic.List<string>();

            // When all four boxes are checked, TablesType "all" is sent with the version and
            // existence checks kept. Otherwise table names are collected by prefix; for example,
            // mail account plus user area gives the names starting MMA_MAIL_ACCOUNT, MMA_MAIL_ROW
            // and USER_AREA. With nothing checked, an empty list is sent.
            if (mailAccount && cardFilter && aisFilter && userArea) // all checked
            {
                body.TablesType = "all";
                body.IgnoreTableVersion = false;
                body.IgnoreTablesExists = false;
            }
            else
            {
                if (mailAccount)
                {
                    body.TableNames.AddRange(
                        MmaService.ListSecondDatabaseNames.Where(n =>
                        n.StartsWith("MMA_MAIL_ACCOUNT") || n.StartsWith("MMA_MAIL_ROW")));
                }

                if (userArea)
                {
                    body.TableNames.AddRange(MmaService.ListSecondDatabaseNames.Where(n =>
                        n.StartsWith("USER_AREA")));
                }

                if (cardFilter)
                {
                    body.TableNames.AddRange(
                        MmaService.ListSecondDatabaseNames.Where(n =>
                        n.StartsWith("MMA_CARD_FILTER")));
                }

                if (aisFilter)
                {
                    body.TableNames.AddRange(
                        MmaService.ListSecondDatabaseNames.Where(n =>
                        n.StartsWith("MMA_AIS_FILTER") || n.StartsWith("MMA_AIS_POSITION_REF")));
                }
            }
            await this.LoadTables (body);
        }

        #endregion ImportMma ShowDialog



        #region Handlers

        internal static string NormalizeCardType(string cardType)
        {
            // Only "Palette" is mapped to "Map". Any other value, null included, is returned
            // unchanged.
            if (cardType != "Palette") return cardType;
            return "Map";
        }

        #endregion Handlers
    }
}
