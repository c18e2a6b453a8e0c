using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Office;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.XtraRichEdit.Export.Rtf;
using DevExpress.XtraScheduler.Native;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using MessageCore.Const;
using Jaldevo.App;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using Jaldevo.Core;
using Jaldevo.Core.Win;
using LanvaNo.Controls.OutlookNarrow;
using LanvaNo.Converters.Project;
using LanvaNo.ViewModel.Survey;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Web.Apps.Mma.Cmd;
using LanvaNo.Web.Apps.Mma.Model;
using LanvaNo.Web.Apps.Mma.Model.Data;
using LanvaNo.Web.Apps.Mma.Model.Flt;
using LanvaNo.Web.Apps.Mma.Query;
using LanvaNo.Web.Mails;
using Jaldevo.Seal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static LanvaNo.Web.TimECPortDataReceiver.TimECPortData;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        async Task<ApiResult> OpenFilterDataInEstimator(List<MmaCardKeyObj> selectedCards, Func<Task<MamdData>> loadMamdData)
        {
            MamdData mamdData = await loadMamdData();
            return await _mmaFilterData_ShowInEstimator(mamdData);
        }
        async Task<ApiResult> RankingFilterToDistance(ApiParams param)
        {
            MamdData mamdData = param.GetValue<MamdData>("MamdData");
            return await _mmaFilterData_ShowToDistance(mamdData);
        }
        async Task<ApiResult> ShowMail(ApiParams param)
        {
            int midIdx = param.GetValue<int>("MidIdx");
            bool openSelf = param.GetValue<bool>("OpenSelf");
            return await _mmaMail_DoMailCmd(midIdx, MccName_Mms.ShowMail, w => w.OpenSelf = openSelf);
        }
        async Task<ApiResult> ReplyCardMail(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

            // The destination mail is resolved first; when none is found, the reply falls back to
            // the card's own mail (MidIdx), and a cancelled choice ends the command with false.
            return CalcAndJudgeDestMail(cardKey, out MmaMailData destMailData, out bool deterministic) switch
            {
                MailDeterminationResult.OK => await AfterDestMailDetermination(destMailData),
                MailDeterminationResult.MailNotFound => await _mmaMail_DoMailCmd(cardKey.MidIdx, MccName_Mms.ReplyCardMail),
                MailDeterminationResult.Cancelled => false,
                _ => false,
            };
            async Task<bool> AfterDestMailDetermination(MmaMailData mailData)
            {
                MmaCardViewCmd cardCmd = ViewObj<LanvaNo.ViewModel.Mma.MmaCardVM>().CardCmd;
                // The reply is sent from the mail created inside the transaction, so it runs only
                // after the destination mail exists and uses its new id rather than the card's
                // original one.
                return await RunTransaction(
                    _mmaCardCmd_TryCreateDestMail(cardCmd, mailData, out _),
                    async (apiResult, newMid) => {
                        return await _mmaMail_DoMailCmd(newMid, MccName_Mms.ReplyCardMail);
                    }
                );
            }
        }
        async Task<ApiResult> ForwardCardMail(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

            return CalcAndJudgeDestMail(cardKey, out MmaMailData destMailData, out bool deterministic) switch
            {
                MailDeterminationResult.OK => await AfterDestMailDetermination(destMailData),
                MailDeterminationResult.MailNotFound => await _mmaMail_DoMailCmd(cardKey.MidIdx, MccName_Mms.ForwardCardMail),
                MailDeterminationResult.Cancelled => false,
                _ => false,
            };
            async Task<bool> AfterDestMailDetermination(MmaMailData mailData)
            {
                MmaCardViewCmd cardCmd = ViewObj<LanvaNo.ViewModel.Mma.MmaCardVM>().CardCmd;
                return await RunTransaction(
                    _mmaCardCmd_TryCreateDestMail(cardCmd, mailData, out _),
                    async (apiResult, newMid) => {
                        return await _mmaMail_DoMailCmd(newMid, MccName_Mms.ForwardCardMail);
                    }
                );
            }
        }
        async Task<ApiResult> ExportToCsv(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }
            // Unlike reply and forward, a cancelled choice here returns true, so cancelling the
            // export is treated as a success rather than a failure.
            return CalcAndJudgeDestMail(cardKey, out MmaMailData destMailData, out bool deterministic) switch
            {
                MailDeterminationResult.OK => await AfterDestMailDetermination(destMailData),
                MailDeterminationResult.MailNotFound => await ExportCardToCsv(cardKey.MidIdx),
                MailDeterminationResult.Cancelled => true,
                _ => false,
            };
            // Export needs no new mail; it uses the chosen destination mail's index directly.
            async Task<bool> AfterDestMailDetermination(MmaMailData mailData)
            {
                return await ExportCardToCsv(mailData.MidIdx);
            }
        }
        async Task<ApiResult> SendReport(ApiParams param, IMessageHost host)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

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
            // Both the determined and the fallback path end here, so the report is built the same
            // way whichever mail index is passed in.
            async Task<bool> SendReport(int midIdx)
            {
                object parameter = null;
                var dataSetupCmdInfo = new {
                    Year = DateTime.Now.Year,
                    Host = host,
                    RequestOwner = GetRequestOwner(host)
                };
                bool supportCS = param.GetValue<bool>("SupportCS");
                // System info is added only when the caller asks for it; weather routing info is
                // always added, so it may extend a parameter that is still null.
                if (supportCS == true) AssignExSystemInfoToParameter(param, ref parameter);

                AssignWeatherRoutingInfoToParameter(param, ref parameter);

                // The time is taken once in UTC and converted to local time, so the confirmation
                // step sees a single fixed moment.
                DateTime utcNow = DateTime.UtcNow;
                // The mail command runs inside the data-setup step, which in turn runs only after
                // the appended editor data is ready; the named flags are passed on from the
                // request unchanged.
                return await EnsureHtmlAppendEditorDataRipened(() => FinishConfirmCardNumber(null, utcNow.ToLocalTime()), () =>
                    {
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
            var cards = param.GetValue<System.Data.DataTable>("RequestWork");
            // int.MinValue is passed as the mail index, the same value that elsewhere in this
            // control marks "no mail".
            return await _mmaMail_SendWithDataTable(cards, host,
                Type__Report, int.MinValue, false, SummaryDeactivedMessage);
        }

        Window GetRequestOwner(IMessageHost host)
        {
            Window window = Window.GetWindow((DependencyObject)host);
            var requestOwner = window as Jaldevo.App.Windows.BaseWindow;
            // The host's window is used unless it is a BaseWindow that has not been loaded yet; in
            // that case this control's window owns the request instead.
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
            // A card with no header mail, or whose header mail is int.MinValue, is ignored, so the
            // action runs only for a real mail.
            if (card.HeaderMid is null || card.HeaderMid is int a && a == int.MinValue) return;

            invoke?.Invoke();
        }

        async Task<ApiResult> SaveToCardManager(ApiParams param)
        {
            MmaCardKeyObj cardKeyObj = param.GetValue<MmaCardKeyObj>("CardKey");

            // A null card key is not rejected here, unlike the other handlers; it goes straight
            // into the current-mail check.
            return _mmaCard_CalcAndJudgeCurrentMail(cardKeyObj, out _, out var mailCreationInfo) switch
            {
                CurrentMailDeterminationResult.OK => await _mmaCard_AfterValidate(),
                CurrentMailDeterminationResult.MailNotFound => await _mmaCard_DoCardCmd(cardKeyObj, MccName_Mms.SaveToCardManager),
                CurrentMailDeterminationResult.Cancelled => false,
                _ => false,
            };
            async Task<bool> _mmaCard_AfterValidate()
            {
                return await RunTransaction(
                    _mmaCardCmd_TryCreateMmcmMail(GetCardCmd(),
                        aux: mmaCardVM => mailCreationInfo is var mci && mci.MailGUID.HasValue && !mci.MailGUID.Value.Equals(mmaCardVM.HeaderMailGUID) ? LanvaNo.ViewModel.TaskVesselPlus.MailUtil.GetAssociatedMid(mmaCardVM.HeaderMailGUID, cmdArgs) : out_<int?>.None),
                    (apiResult, newMidAux) => {
                        // Saving to the vessel manager takes the source mail index from the
                        // transaction result together with the auxiliary id, and reads
                        // newMidAux.Value without a null check.
                        return _mmaCommon_SaveToVesselManager(((TransactionApiResult)apiResult).MidIdxFrom, newMidAux.Value);
                    }
                );
            }
        }
        async Task<ApiResult> SaveToVesselManager(ApiParams param)
        {
            MmaCardKeyObj cardKeys = param.GetValue<MmaCardKeyObj>("CardKey");
            if(cardKeys is null) {
                return false;
            }
            // int.MinValue stands for "no auxiliary mail" when saving straight from the card's own
            // mail.
            return await _mmaCommon_SaveToVesselManager(cardKeys.MidIdx, int.MinValue);
        }
        async Task<ApiResult> EditCard(ApiParams param, IMessageHost host)
        {
            var bi = param.GetValue<MmaCardOfferBookInfo>("BookInfo");
            bool mailDeletionNeedless = param.GetValue<bool>("MailDeletionNeedless");
            // BookInfo is used without a null check, so a request without it fails at this line.
            int midIdx = bi.MidIdx;
            return await _mmaMail_EditCard(host, midIdx, bi, mailDeletionNeedless);
        }

        async Task<ApiResult> ReplyToCardContact(ApiParams param)
        {
            MmaCardKeyObj cardKeyObj = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKeyObj is null) {
                return false;
            }

            // A contact can be shown only when a destination mail is found; when none is found,
            // the handler falls back to a plain card-mail reply.
            return CalcAndJudgeDestMail(cardKeyObj, out MmaMailData destMailData, out bool deterministic) switch
            {
                MailDeterminationResult.OK => await AfterDestMailDetermination(destMailData),
                MailDeterminationResult.MailNotFound => await _mmaMail_DoMailCmd(cardKeyObj.MidIdx, MccName_Mms.ReplyCardMail),
                MailDeterminationResult.Cancelled => false,
                _ => false,
            };
            async Task<bool> AfterDestMailDetermination(MmaMailData mailData)
            {
                // The contact master is looked up from the destination mail's contact and mapped
                // to a ContactInfo before the dialog opens.
                ContactInfo contInfo = await Direct<MCont>(new MCont().Find(mailData.MCtac), (p, args) => {
                    args.OutputValue = ViewModel.Masters.ContactVM.ToContactInfo(args.MasterData);
                });
                await new Message.Controls.Common.CardContactInfoDialogOpener().OpenCardContactInfo(this, contInfo, ContactInfo__OpenerArgs__OpenerKind.MMAManager__ReplyCardContact);
                return true;
            }
        }
    }
}
