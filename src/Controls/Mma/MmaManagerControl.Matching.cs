/*
 * Dispatches named API requests from a web host to handlers, most of which queue their UI work on
 * the dispatcher and return an empty success at once. Dwt option and area selection take one of
 * two paths: an embedded web dialog when the host's controller backup carries a project id, or a
 * local window otherwise. Either way, the result is pushed back to the page through a JavaScript
 * call. Card matching is a two-call protocol: MatchCards creates a completion source, shows a
 * modal CardMatchingWindow and awaits that source, and SelectCard later completes it. The fields
 * inDwtOption, pendingArea and matchCardsTaskCompletionSource carry state between these calls, and
 * ranking filters all funnel into RunFilterMamdToEstimator.
 */
namespace LanvaNo.Controls.Mma {
    using DevExpress.Xpf.Office;
    using Jaldevo.App.Calculations;
    using Jaldevo.App.Data;
    using Jaldevo.App.Web;
    using LanvaNo.Configs;
    using LanvaNo.Data;
    using LanvaNo.Theme;
    using LanvaNo.Web;
    using LanvaNo.Web.Apps;
    using LanvaNo.Web.Apps.Area;
    using LanvaNo.Web.Apps.CalculationModels;
    using LanvaNo.Web.Apps.CalculationModels.FO.CalculationResults;
    using LanvaNo.Web.Apps.CalculationModels.FO.PowerCalculation;
    using LanvaNo.Web.Apps.CalculationModels.FO.PureCalculation;
    using LanvaNo.Web.Apps.CalculationModels.FO.VoyageCalculation;
    using LanvaNo.Web.Apps.CargoOperationsTime;
    using LanvaNo.Web.Apps.Emission;
    using LanvaNo.Web.Apps.EmissionPlan;
    using LanvaNo.Web.Apps.EmissionRecord;
    using LanvaNo.Web.Apps.Mma;
    using LanvaNo.Web.Apps.SpeedProfileOptimization;
    using LanvaNo.Windows;
    using LanvaNo.Windows.Area;
    using LanvaNo.Windows.Mma;
    using LanvaNo.Windows.Vessel;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public partial class MmaManagerControl: ManagerControlBase, IApiRunner {

        /// <summary>
        /// Resolves a request in a fixed order: the area handler, then this switch on the method
        /// name, then MmaHandler as the fallback.
        /// </summary>
        public Task<ApiResult> Run(ApiParams param, IApiRunner host) {

            #region Code for Area Handler

            // Area requests are tested first, so they never reach the name switch below even if a
            // name would match.
            if (IsAreaHandlerRequests(param)) return AreaHandler(param);

            #endregion

            var methodName = param.method.GetMethodName();

            switch (methodName) {
                #region Dwt Option, AreaSelectAPI, MatchCardsAPI for selecting area and calculation models

                // Synchronous handlers are wrapped with Task.FromResult; their visible work runs
                // later on the dispatcher, so the returned result does not reflect what the user
                // chose.
                case "OpenDwtOption":
                    return Task.FromResult(OpenDwtOption(param, host));
                case "SelectArea":
                    return Task.FromResult(SelectArea(param, host));
                case "SelectVessel":
                    return Task.FromResult(SelectVessel(host));
                case "ConsumePendingArea":
                    return Task.FromResult(ConsumePendingArea(param));
                case "MatchCards":
                    // The returned task stays pending until a later SelectCard request completes
                    // the shared completion source.
                    return MatchCards(param);
                case "SelectCard":
                    return Task.FromResult(SelectCard(param));
                case "CloseMatchingWindow":
                    return Task.FromResult(CloseMatchingWindow(param));

                #endregion

                #region Ranking (Tonnage and Cargo)

                case "TonnageRankingFilterToEstimator":
                    return TonnageRankingFilterToEstimator(param);

                case "TonnageFilterToEstimator":
                    return TonnageFilterToEstimator(param);

                case "CargoFilterToEstimator":
                    return CargoFilterToEstimator(param);

                case "TcFilterToEstimator":
                    return TcFilterToEstimator(param);

                // nameof keeps the case label equal to the method name; SaveAs runs on the UI
                // thread at Send priority and its task is returned directly.
                case nameof(SaveAs):                    
                    return JaldevoMainWindow.CastInvoke(()=> SaveAs(param, host), DispatcherPriority.Send);
                    
                #endregion
            }
            // Every method name not listed above is handled by MmaHandler.
            return MmaHandler(param);
        }

        #region Dwt Option, AreaSelectAPI, MatchCardsAPI
        /// <summary>
        /// Returns success immediately; the dialog is opened later at Background priority, and its
        /// outcome reaches the page only through callbacks.
        /// </summary>
        private ApiResult OpenDwtOption(ApiParams param, IApiRunner host) {
            JaldevoMainWindow.CastInvoke(() => {

                var mainHtmlWindow = host as HtmlWindow;
                var projectId = GetController(mainHtmlWindow)?.Backup?.ProjectId;

                #region Extra Projects DwtOption

                // A non-null project id selects the Extra Projects path, which reads vessels from
                // the project baseline instead of opening the local window.
                if (projectId != null) {
                    var propertyDefinition = new VesselPropertyDefinitionType[]{
                            VesselPropertyDefinitionType.Uuid,
                            VesselPropertyDefinitionType.Name,
                            VesselPropertyDefinitionType.BeamMoulded,
                            VesselPropertyDefinitionType.LengthOverall,
                            VesselPropertyDefinitionType.SummerDwt
                        };
                    // The cast is safe because of the null check. Only five properties, Uuid,
                    // name, beam, length overall and summer DWT, are requested for each vessel.
                    var baselineLps = GetLpsDataFromBaseline<VesselData>((Guid)projectId, VesselHandler.GetEntityName(), propertyDefinition);
                    var vesselItems = PerformSealOperation(() => LsEncryptHelper.ConvertLpsDataToVesselItemObj(baselineLps.ToList()), LsApplicationType.Mma);

                    var cppWeb = mainHtmlWindow.FindChild<ChildView_Web>().FirstOrDefault();

                    // The chosen vessel is only stored here; SelectVessel later serialises
                    // inDwtOption and sends it to the page.
                    ChildViewCppWebHelper.OpenDwtOption(cppWeb, vesselItems, rel => {
                        inDwtOption = rel;
                    });
                }
                #endregion

                #region Current Project DwtOption
                else {
                    // The first request parameter must be a VesselPropertyDefinitionGroup, and the
                    // window's result is sent to the page as JSON through SetCreatePageDwtJson.
                    OpenDwtOptionWindow(result => {
                        WebHelper.CallJavascriptFunctionSafety(mainHtmlWindow, ChildViewCppWebHelper.SetCreatePageDwtJson,
                            JsonSerializeHelper.GetJsonString(result, null)
                        );
                    }, (VesselPropertyDefinitionGroup)param[0]
                    );
                }
                #endregion

            }, DispatcherPriority.Background);
            return ApiResultHelper.EmptySuccess();
        }

        // host:MainWindow 或 Extra Projects
        private ApiResult SelectArea(ApiParams param, IApiRunner host) {
            JaldevoMainWindow.CastInvoke(() => {

                var mainHtmlWindow = host as HtmlWindow;
                var projectId = GetController(mainHtmlWindow)?.Backup?.ProjectId;

                #region Extra Projects SelectAreaWindow

                if (projectId != null) {
                    // Areas are scoped to the project's default branch, and the same branch id is
                    // passed to the web dialog as a string.
                    var branchId = ProjectBranchHelper.GetDefaultBranchId((Guid)projectId);
                    var areaScopeSetter = ProjectBranchHelper.CreateAreaScopeSetter(branchId);
                    var areaScopes = PerformSealOperation(() => DataAccessHelper.GetAreas(areaScopeSetter), LsApplicationType.Mma);

                    var cppWeb = mainHtmlWindow.FindChild<ChildView_Web>().FirstOrDefault();

                    ChildViewCppWebHelper.OpenSelectAreaWindow(cppWeb, areaScopes, branchId.ToString(), rel => {
                        // The result starts as a failure, so a cancelled selection (rel null) or a
                        // failed area fetch still reports Result false to the page.
                        var xxResult = new ApiResult {
                            Result = false
                        };
                        if(rel != null) {
                            PerformSealOperation(() => {
                                AreaCurl.GetAreaData(new AreaItemObj(rel), (err, data) => {
                                    // Id, name and page id are filled in only when the fetch
                                    // succeeds; otherwise only the error message is copied.
                                    if (err.Result) {
                                        xxResult.Result = true;
                                        xxResult.Data = new {
                                            areaId = data.Uuid,
                                            areaName = data.Name,
                                            pageId = typeof(AreaItemObj).GetCustomAttribute<ApiPageAttribute>().PageId,
                                        };
                                    } else
                                        xxResult.Message = err.Message;
                                });
                            }, LsApplicationType.Area);
                        }
                        // The page is notified whether or not an area was chosen.
                        WebHelper.CallJavascriptFunctionSafety(mainHtmlWindow, ChildViewCppWebHelper.SetCreatePageAreaJson,
                            JsonSerializeHelper.GetJsonString(xxResult, null)
                        );
                    });
                }
                #endregion

                #region Current Project SelectAreaWindow
                else {
                    // The local window's output is wrapped in a plain ApiResult and sent through
                    // the same JavaScript function as the web path.
                    OpenSelectAreaWindow(out var data);
                    WebHelper.CallJavascriptFunctionSafety(mainHtmlWindow, ChildViewCppWebHelper.SetCreatePageAreaJson,
                        JsonSerializeHelper.GetJsonString(new ApiResult(data), null)
                    );
                }
                #endregion

            }, DispatcherPriority.Background);
            return ApiResultHelper.EmptySuccess();
        }

        /// <summary>
        /// Replays the last vessel stored by OpenDwtOption's web callback. When nothing is stored,
        /// the page is not called, but success is still returned.
        /// </summary>
        private ApiResult SelectVessel(IApiRunner host) {
            JaldevoMainWindow.CastInvoke(() => {
                if (inDwtOption != null) {
                    var mainHtmlWindow = host as HtmlWindow;
                    var json = JsonSerializeHelper.GetJsonString(inDwtOption, null);
                    WebHelper.CallJavascriptFunctionSafety(mainHtmlWindow, ChildViewCppWebHelper.SetCreatePageDwtJson, json);
                }
            }, DispatcherPriority.Background);

            return ApiResultHelper.EmptySuccess();
        }

        private ApiResult ConsumePendingArea(ApiParams param) {
            // Read-and-clear: the first call returns the pending area, and a second call returns
            // null data until pendingArea is set again.
            var returnArea = pendingArea;
            pendingArea = null;
            return ApiResultHelper.BuildSuccessResultWithData(returnArea);
        }

        private async Task<ApiResult> MatchCards(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<MatchCardsApiRequest>(param.ToString());
            // A fresh completion source is created for each call; SelectCard completes whichever
            // source is current at that moment.
            matchCardsTaskCompletionSource = new TaskCompletionSource<ApiResult>();

            // Summer DWT is looked up before any UI work and is null when the vessel is not found;
            // it is the only data returned to the caller.
            var dwtInput = GetVesselItemObj(body.VesselUuid)?.SummerDwt;

            await JaldevoMainWindow.CastInvoke(async () => {
                var mmaManagerControl = GetActiveMmaControl();                

                // A blank manager may not be loaded yet, so this polls every 100 ms until IsLoaded
                // is true before querying its estimator.
                if (mmaManagerControl is BlankMmaManagerControl blankControl) {
                    while (!blankControl.IsLoaded) {
                        await Task.Delay(100);
                    }
                }

                var mmaEstimatorControl = mmaManagerControl.GetActiveMmaEstimatorControl();
                CardMatchingWindow matchingWindow = null;
                // With no active estimator, the window opens empty. Otherwise, it is seeded with
                // the estimator's ranking results and the matching results already stored in its
                // input.
                if (mmaEstimatorControl == null) {
                    matchingWindow = new CardMatchingWindow();
                } else {
                    var controller = mmaEstimatorControl.GetController();
                    var mmaGeneralWebInput = controller.frameData.input.GetMmaGeneralWebInput();
                    var cardMatchRankingResults = controller.Output.GetMmaCardMatchRankingResults();
                    matchingWindow = new CardMatchingWindow(mmaEstimatorControl.ParentWindow, body, cardMatchRankingResults, mmaGeneralWebInput.MatchingResults);
                }
                var vm = matchingWindow.DataContext as CardMatchingViewModel;
                vm.MatchWithEmission(body);
                // ShowDialog blocks this dispatcher callback until the window closes, for example
                // when SelectCard closes it.
                matchingWindow.ShowDialog();
            }, DispatcherPriority.ApplicationIdle);

            // Waits for SelectCard. The CardId it sets is not read here; the response carries only
            // DwtInput.
            await matchCardsTaskCompletionSource.Task;
            return ApiResultHelper.BuildSuccessResultWithData(new {
                DwtInput = dwtInput
            });
        }

        /// <summary>
        /// Requires a prior MatchCards call. A TaskCompletionSource accepts SetResult only once, so
        /// this completes one MatchCards wait.
        /// </summary>
        private ApiResult SelectCard(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<CardRequestObj>((string)param.GetObject());
            int? cardId = body.CardId;
            JaldevoMainWindow.CastInvoke(() => {
                matchCardsTaskCompletionSource.SetResult(new ApiResult(new { CardId = cardId }));
                var mmaManagerControl = GetActiveMmaControl();
                var blankControl = mmaManagerControl as BlankMmaManagerControl;
                var mmaEstimatorControl = mmaManagerControl.GetActiveMmaEstimatorControl();
                if (mmaEstimatorControl != null && blankControl != null && body.CardAssignTo.HasValue) {
                    // blankControl comes from an "as" cast, so the assignment is recorded only
                    // when the active manager is a BlankMmaManagerControl.
                    var mmaGeneralWebInput = blankControl.GetCardScopedGeneralWebInputMutate();                    
                    // Removing any entry with the same assignment first keeps at most one card per
                    // assignment; selecting card 7 for an assignment that held card 3 leaves only
                    // card 7.
                    mmaGeneralWebInput.MatchingResults.Results.RemoveAll(p => p.Assign == body.CardAssignTo);
                    mmaGeneralWebInput.MatchingResults.Results.Add(
                        new MmaCardMatchingResultsItem {
                            CardId = cardId,
                            Assign = (AssignType)body.CardAssignTo
                        }
                    );
                }                
                // The matching window is looked up among the children of the main window's current
                // page Grid, and it is closed only if one is found.
                var cardMatchingWindow = (((JaldevoMainWindow)System.Windows.Application.Current.MainWindow).CurrentPageOrView as Grid).Children.OfType<CardMatchingWindow>().FirstOrDefault();
                if (cardMatchingWindow != null) cardMatchingWindow.Close();
            }, DispatcherPriority.Background);
            return ApiResultHelper.EmptySuccess();
        }

        /// <summary>
        /// Closing is delegated to CardMatchingWindow.CloseOpened and is queued at Background
        /// priority.
        /// </summary>
        private ApiResult CloseMatchingWindow(ApiParams param) {
            JaldevoMainWindow.CastInvoke(() => {
                CardMatchingWindow.CloseOpened();
            }, DispatcherPriority.Background);
            return ApiResultHelper.EmptySuccess();
        }
        #endregion

        #region Ranking (Tonnage,Cargo,Tc)
        /// <summary>
        /// All four ranking handlers share one shape: deserialise a typed filter request, then pass
        /// RunFilterMamdToEstimator a loader and a credentials factory. Each handler differs only
        /// in its filter type, estimator control and calculation name constant.
        /// </summary>
        private Task<ApiResult> TonnageRankingFilterToEstimator(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<MmaFilterMamdRequestObj<MmaTonnageRankingFilterObj>>((string)param.GetObject());
            // Both lambdas capture the parsed body, so the loader and the credentials are built
            // from the same request.
            return RunFilterMamdToEstimator((control, handler) =>
                global::LanvaNo.Controls.Mma.Ranking.TonnageRankingEstimatorControl.Load(control, handler, body),
                () => GetEstimatorCredentials(body, TrendEstimator.CalculationNameConstant)
            );
        }
        /// <summary>
        /// Pairs the tonnage filter with TonnageEstimatorControl and the Ship calculation name.
        /// </summary>
        private Task<ApiResult> TonnageFilterToEstimator(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<MmaFilterMamdRequestObj<MmaTonnageFilterObj>>((string)param.GetObject());
            return RunFilterMamdToEstimator((control, handler) =>
                global::LanvaNo.Controls.Mma.Ranking.TonnageEstimatorControl.Load(control, handler, body),
                () => GetEstimatorCredentials(body, Ship.CalculationNameConstant)
            );
        }
        /// <summary>
        /// Pairs the cargo filter with CargoEstimatorControl and the Cargo calculation name.
        /// </summary>
        private Task<ApiResult> CargoFilterToEstimator(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<MmaFilterMamdRequestObj<MmaCargoFilterObj>>((string)param.GetObject());
            return RunFilterMamdToEstimator((control, handler) =>
                global::LanvaNo.Controls.Mma.Ranking.CargoEstimatorControl.Load(control, handler, body),
                () => GetEstimatorCredentials(body, Cargo.CalculationNameConstant)
            );
        }
        /// <summary>
        /// Pairs the Tc filter with TcEstimatorControl and the TcAnalysis calculation name.
        /// </summary>
        private Task<ApiResult> TcFilterToEstimator(ApiParams param) {
            var body = JsonSerializeHelper.GetJsonObject<MmaFilterMamdRequestObj<MmaTcFilterObj>>((string)param.GetObject());
            return RunFilterMamdToEstimator((control, handler) =>
                global::LanvaNo.Controls.Mma.Ranking.TcEstimatorControl.Load(control, handler, body),
                () => GetEstimatorCredentials(body, TcAnalysis.CalculationNameConstant)
            );
        }
        #endregion
    }
}
