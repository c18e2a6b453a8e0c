using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using Jaldevo.Core;
using LanvaNo.Converters.Project;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Model.Mma;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows.Mma;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        async Task<ApiResult> OpenFilterDataInEstimator(List<MmaCardKeyObj> selectedCards, Func<Task<MamdData>> loadMamdData)
        {
            MamdData mamdData = await loadMamdData();
            return OpenInProgram(MamdProgram.EstimatorForFilter, mamdData);
        }
        ApiResult RankingFilterToDistance(ApiParams param)
        {
            MamdData mamdData = param.GetValue<MamdData>("MamdData");
            return OpenInProgram(MamdProgram.DistanceForMatching, mamdData);
        }
        async Task<ApiResult> ShowMail(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            return await RaiseCardMailEvent(cardKey, OnShowMail);
        }
        async Task<ApiResult> ReplyCardMail(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

            // The reply answers the mail that the card was read from.
            return await RaiseCardMailEvent(cardKey, ReplyButtonClicked);
        }
        async Task<ApiResult> ForwardCardMail(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }

            return await RaiseCardMailEvent(cardKey, ForwardButtonClicked);
        }
        async Task<ApiResult> ExportToCsv(ApiParams param)
        {
            MmaCardKeyObj cardKey = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKey is null) {
                return false;
            }
            // Export needs no mail; the main window writes the card to the chosen file.
            var record = await ViewModel.LoadCardRecord(cardKey.CardType, cardKey.CardId);
            if (record is null) {
                return false;
            }
            ExportToCsvButtonClicked?.Invoke(this, new List<ICardItem> { LanvaNo.ViewModel.Card.CardManager.ToCardItem(record) });
            return true;
        }
        async Task<ApiResult> SaveToCardManager(ApiParams param)
        {
            MmaCardKeyObj cardKeyObj = param.GetValue<MmaCardKeyObj>("CardKey");

            // A null card key is not rejected here, unlike the other handlers; the request fails.
            // The card joins the card manager as a new card, linked to the mail it was read from.
            await ViewModel.SaveToCardManager(cardKeyObj.CardType, cardKeyObj.CardId, CardManager);
            return true;
        }
        async Task<ApiResult> SaveToVesselManager(ApiParams param)
        {
            MmaCardKeyObj cardKeys = param.GetValue<MmaCardKeyObj>("CardKey");
            if(cardKeys is null) {
                return false;
            }
            // Only a tonnage card names a vessel; the main window opens the new vessel from it.
            if (await ViewModel.LoadCardRecord(cardKeys.CardType, cardKeys.CardId) is not TonnageRecord tonnage) {
                return false;
            }
            NewVesselButtonClicked?.Invoke(this, (tonnage.ToCardItem(), true));
            return true;
        }
        ApiResult EditCard(ApiParams param, IMessageHost host)
        {
            var bi = param.GetValue<MmaCardKeyObj>("CardKey");
            // CardKey is used without a null check, so a request without it fails at this line.
            var cardType = Enum.Parse<CardType>(bi.CardType);
            return MmaCardEditWindow.OpenAsDialog(cardType, bi.CardId, host.HostWindow);
        }

        async Task<ApiResult> ReplyToCardContact(ApiParams param)
        {
            MmaCardKeyObj cardKeyObj = param.GetValue<MmaCardKeyObj>("CardKey");
            if (cardKeyObj is null) {
                return false;
            }

            // The reply goes to the sender of the card's mail (its contact as the analysis read it).
            var record = await ViewModel.LoadCardRecord(cardKeyObj.CardType, cardKeyObj.CardId);
            if (record?.GetCardContactInfo() is not CardContactInfo contact) {
                return false;
            }
            ReplyToCardContactClicked?.Invoke(this, (record.GetCardMailInfo(), contact, LanvaNo.ViewModel.Card.CardManager.ToCardItem(record)));
            return true;
        }
    }
}
