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
            var cardKey = param.To<CardRequestObj>();
            return await RaiseCardMailEvent(cardKey, OnShowMail);
        }
        async Task<ApiResult> ReplyCardMail(ApiParams param)
        {
            var cardKey = param.To<CardRequestObj>();
            if (cardKey is null) {
                return false;
            }

            // The reply answers the mail that the card was read from.
            return await RaiseCardMailEvent(cardKey, ReplyButtonClicked);
        }
        async Task<ApiResult> ForwardCardMail(ApiParams param)
        {
            var cardKey = param.To<CardRequestObj>();
            if (cardKey is null) {
                return false;
            }

            return await RaiseCardMailEvent(cardKey, ForwardButtonClicked);
        }
        async Task<ApiResult> ExportToCsv(ApiParams param)
        {
            var cardKey = param.To<CardRequestObj>();
            if (cardKey is null) {
                return false;
            }
            // Export needs no mail; the main window writes the card to the chosen file.
            var record = await LoadRequestedRecord(cardKey);
            if (record is null) {
                return false;
            }
            ExportToCsvButtonClicked?.Invoke(this, new List<ICardItem> { LanvaNo.ViewModel.Card.CardManager.ToCardItem(record) });
            return true;
        }
        async Task<ApiResult> SaveToCardManager(ApiParams param)
        {
            var cardKeyObj = param.To<CardRequestObj>();

            // A null card key is not rejected here, unlike the other handlers; the request fails.
            // The card joins the card manager as a new card, linked to the mail it was read from.
            await ViewModel.SaveToCardManager(cardKeyObj.CardType, cardKeyObj.CardId.Value, CardManager);
            return true;
        }
        async Task<ApiResult> SaveToVesselManager(ApiParams param)
        {
            var cardKeys = param.To<SaveToVesselRequestObj>();
            if(cardKeys is null) {
                return false;
            }
            // Only a tonnage card names a vessel; the main window opens the new vessel from it when asked.
            if (await LoadRequestedRecord(cardKeys) is not TonnageRecord tonnage) {
                return false;
            }
            NewVesselButtonClicked?.Invoke(this, (tonnage.ToCardItem(), cardKeys.CreateNew));
            return true;
        }
        ApiResult EditCard(ApiParams param, IMessageHost host)
        {
            var bi = param.To<CardRequestObj>();
            // The card is used without a null check, so a request without it fails at this line.
            var cardType = Enum.Parse<CardType>(bi.CardType);
            return MmaCardEditWindow.OpenAsDialog(cardType, bi.CardId.Value, host.HostWindow);
        }

        async Task<ApiResult> ReplyToCardContact(ApiParams param)
        {
            var cardKeyObj = param.To<CardRequestObj>();
            if (cardKeyObj is null) {
                return false;
            }

            // The reply goes to the sender of the card's mail (its contact as the analysis read it).
            var record = await LoadRequestedRecord(cardKeyObj);
            if (record?.GetCardContactInfo() is not CardContactInfo contact) {
                return false;
            }
            ReplyToCardContactClicked?.Invoke(this, (record.GetCardMailInfo(), contact, LanvaNo.ViewModel.Card.CardManager.ToCardItem(record)));
            return true;
        }
    }
}
