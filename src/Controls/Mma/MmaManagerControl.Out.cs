/*
 * Handles report and unanalysed-data send requests for the MMA tab and dispatches the tab's named
 * page requests. SendReport reads a card key from the request parameters and picks a destination
 * mail index. It then hands a chain of callbacks to the editor, data-setup and mail-command
 * helpers, with every other flag read from the parameters by name. Run first offers each request
 * to areaHandler, then matches the method name, and passes anything unmatched to mmaHandler.
 */
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    /// <summary>
    /// Members moved out of .CardActions that nothing here can serve: the report mail with its weather routing
    /// and office data, and the unanalysed cards and mails sent as data tables, on a mail command and
    /// transaction model that no file holds; out of the build.
    /// </summary>
    public partial class MmaManagerControl
    {
        async Task<ApiResult> SendReport(ApiParams param, IMessageHost host)
        {
            // A missing card key ends the request with a false result before any mail is looked
            // up.
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

            // OK sends to the determined mail's index. MailNotFound still sends, using the card
            // key's own MidIdx. Cancelled and any other result give false without sending.
            return CalcAndJudgeDestMail(cardKey, out MmaMailData destMailData, out bool deterministic) switch
            {
                MailDeterminationResult.OK => await AfterDestMailDetermination(destMailData),
                MailDeterminationResult.MailNotFound => await SendReport(cardKey.MidIdx),
                MailDeterminationResult.Cancelled => false,
                _ => false,
            };
            async Task<bool> AfterDestMailDetermination(MmaMailData mailData)
            {
                return await SendReport(mailData.MidIdx);
            }
            // The calls with an int resolve to this local function, not recursively to the outer
            // SendReport, because the local name hides the method inside this body.
            async Task<bool> SendReport(int midIdx)
            {
                object parameter = null;
                // The year comes from the local clock, and the owner window from GetRequestOwner.
                // The object goes to _mmaMail_Ensure_DataSetup as its setup data.
                var dataSetupCmdInfo = new {
                    Year = DateTime.Now.Year,
                    Host = host,
                    RequestOwner = GetRequestOwner(host)
                };
                bool supportCS = param.GetValue<bool>("SupportCS");
                // The external-system info is added only when SupportCS is true, but the weather
                // routing info is added on every call.
                if (supportCS == true) AssignExSystemInfoToParameter(param, ref parameter);

                AssignWeatherRoutingInfoToParameter(param, ref parameter);

                // The time is captured here, when the callback is built, so
                // FinishConfirmCardNumber gets this moment converted to local time, not the moment
                // it runs.
                DateTime utcNow = DateTime.UtcNow;
                // The first callback finishes the card number, the second performs the send, and
                // the third fills the mail item's parameters from the boxes for this midIdx. Each
                // named argument after those is a request value read by its key.
                return await EnsureHtmlAppendEditorDataRipened(() => FinishConfirmCardNumber(null, utcNow.ToLocalTime()), () =>
                    {
                        // The mail command runs inside data setup. On execution it cancels the
                        // mail check box as a non-main execution, with empty second and third
                        // actions. On completion it passes e to EnableDialogResult.
                        return _mmaMail_Ensure_DataSetup(() => _mmaMail_DoMailCmd(midIdx, MccName_Mms.SendReport,
                        w => OnOneCommandExecution(() => DoCancelMailCheckBox(), () => { }, () => { }, isMainExecution: false), (p, e) => {
                            EnableDialogResult(e);
                        }),
                        dataSetupCmdInfo
                        );
                    },
                    p => SetMailItemParameterByBoxes(p, midIdx),
                    deterministicCardCheckBox: param.GetValue<bool>("DeterministicCardCheckBox"),
                    deterministicEndDateCheckBox: GetEndDateCheckBoxValue(param),
                    acceptedHtmlAppendEditorData: param.GetValue<string>("AcceptedHtmlAppendEditorData"),
                    okButton: param.GetValue<bool>("OkButton"),
                    agreedToContinue: param.GetValue<bool>("AgreedToContinue"),
                    isClockChangeCancelMail: param.GetValue<bool>("IsClockChangeCancelMail"),
                    acceptedNewRecipientsEditorData: param.GetValue<string>("AcceptedNewRecipientsEditorData"),
                    initialTo: param.GetValue<string>("InitialTo"),
                    initialStartTime: param.GetValue<DateTime>("InitialStartTime"),
                    withClockChangeNotification: param.GetValue<bool>("WithClockChangeNotification"),
                    nextAdvice: param.GetValue<object>("NextAdvice") as Tuple<MLef, MLef, Tuple<object, LstAdv>>
                    );
            }
        }
        async Task<ApiResult> SendUnanalyzedCards(ApiParams param, IMessageHost host)
        {
            // The cards come from the "RequestWork" table, and the host is passed on with them.
            // SendUnanalyzedMails reads "Work" instead and sends without a host.
            var cards = param.GetValue<System.Data.DataTable>("RequestWork");
            return await _mmaMail_SendWithDataTable(cards, host,
                Type__Report, int.MinValue, false, SummaryDeactivedMessage);
        }

        Window GetRequestOwner(IMessageHost host)
        {
            // The cast throws InvalidCastException if host is not a DependencyObject.
            // Window.GetWindow gives null when the host is not inside a window.
            Window window = Window.GetWindow((DependencyObject)host);
            var requestOwner = window as Jaldevo.App.Windows.BaseWindow;
            // The host's window is used when it is not a BaseWindow, including null, or when it is
            // already loaded. Example: a BaseWindow whose IsLoaded is false gives this control's
            // own window instead.
            return requestOwner is null || requestOwner.IsLoaded ? window : Window.GetWindow(this);
        }

        async Task<ApiResult> SendUnanalyzedMails(ApiParams param)
        {
            var dt = param.GetValue<System.Data.DataTable>("Work");
            return await _mmaMail_Send(dt,
                Type__Report, int.MinValue, false, SummaryDeactivedMessage);
        }

        void InvokeWithValidMail(Message.ViewModel.Mma.MmaManagerVM.MmaCardData card, Action invoke)
        {
            // Both a null HeaderMid and int.MinValue skip the action.
            if (card.HeaderMid is null || card.HeaderMid is int a && a == int.MinValue) return;

            // A null action is ignored.
            invoke?.Invoke();
        }
    }

    /// <summary>
    /// Moved out of .cs: its page dispatch (Run, a second one beside MmaManagerControl.Mma.cs, which
    /// takes its names of the tab's own actions), whose other actions (buoys, codes, limits,
    /// markets, tickets, estimations, TC hire…) and area-handler first refusal belong to a voyage
    /// estimator and ticketing program that no file holds; out of the build.
    /// </summary>
    public partial class MmaManagerControl
    {
        public async Task<ApiResult> Run(ApiParams param, IMessageHost host)
        {
            // The area handler gets first refusal: when it can handle the request, its result is
            // returned and the method name is never examined.
            if (this.areaHandler.CanHandle(param))
            {
                return await this.areaHandler.Handle(param);
            }

            // Names match exactly and case-sensitively. Synchronous actions are wrapped in
            // ApiParams.OkResult, and handlers that already give an ApiResult are returned as they
            // are.
            switch (param.Method)
            {
                case "Action Buoy":
                    return ApiParams.OkResult(this.ActionBuoy(param, host));
                case "Action Code":
                    return ApiParams.OkResult(this.ActionCode(param, host));
                case "Action MsgBox":
                    return ApiParams.OkResult(this.ActionMsgBox(host));
                case "Action Rect":
                    return ApiParams.OkResult(this.ActionRect(param, host));
                case "AR initialize":
                    return ApiParams.OkResult(this.ArInitialize(param, host));
                case "Close Area Menu":
                    return this.CloseAreaMenu(param);
                case "Open Option":
                    return OpenDwtOption(param, host);
                case "Select Area":
                    return SelectArea(param, host);
                case "Select Vessel":
                    return SelectVessel(host);
                case "Consume Area":
                    return ConsumePendingArea(param);
                case "Match Cards":
                    return await MatchCards(param);
                case "Select Card":
                    return SelectCard(param);
                case "Close Matching Window":
                    return CloseMatchingWindow(param);
                case "Action Area Case":
                    return ApiParams.OkResult(this.ActionAreaCase(param, host));
                case "Action Tool":
                    return ApiParams.OkResult(this.ActionTool(param, host));
                case "Init Time Limit":
                    return ApiParams.OkResult(this.InitTimeLimit(param));
                case "Action Limit":
                    return ApiParams.OkResult(this.ActionLimit(param, host));
                case "Action Port Limit":
                    return ApiParams.OkResult(this.ActionPortLimit(param, host));
                case "Action Open Page":
                    return ApiParams.OkResult(this.ActionOpenPage(param));
                case "Init Tc":
                    return this.InitTc(param);
                case "Action Tc":
                    return this.ActionTc(param, host);
                case "Loading Listing":
                    return ApiParams.OkResult(this.LoadingListing(param));
                case "Action Market":
                    return this.ActionMarket(param);
                case "Action Operation":
                    return ApiParams.OkResult(this.ActionOperation(param));
                case "Action Filter":
                    return ApiParams.OkResult(this.ActionFilter(param));
                case "Action File":
                    return ApiParams.OkResult(this.ActionFile(param, host));
                case "Action Widget Filter":
                    return ApiParams.OkResult(this.ActionWidgetFilter(param));
                case "Action Ship":
                    return ApiParams.OkResult(this.ActionShip(param));
                case "Action Directory":
                    return ApiParams.OkResult(this.ActionDirectory(param, host));
                case "Action Combo Box":
                    return ApiParams.OkResult(this.ActionComboBox(param, host));
                case "Action Estimation":
                    return ApiParams.OkResult(this.ActionEstimation(param, host));
                case "Action Ticket Window":
                    return ApiParams.OkResult(this.ActionTicketWindow(param, host));
                case "Action TC_Hire":
                    return this.ActionTcHire(param);
                case "Filter_To_Estimator_Estimation":
                    return this.FilterToEstimatorEstimation(param);
                // The names with "@" each await an asynchronous filter and return its result
                // directly.
                case "Action @tonnage-ranking":
                    return await TonnageRankingFilterToEstimator(param);
                case "Action @tonnage@":
                    return await TonnageFilterToEstimator(param);
                case "Action @cargo@":
                    return await CargoFilterToEstimator(param);
                case "Action @tc":
                    return await TcFilterToEstimator(param);
                // Any name not listed above goes to mmaHandler, so a misspelt method name reaches
                // it rather than failing here.
                default:
                    return await this.mmaHandler.Handle(param);
            }
        }

    }
}
