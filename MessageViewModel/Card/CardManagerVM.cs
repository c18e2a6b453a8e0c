using Jaldevo.App.Web;
using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Card
{
    /// <summary>
    /// The card page's view model: the card lists that the page shows, and the page's card
    /// operations on the card manager (the "…ForApp" calls take the page's request as it came).
    /// </summary>
    public class CardManagerVM : ViewModelBase
    {
        private List<CardRecord> tonnages = new List<CardRecord>();
        private List<CardRecord> cargos = new List<CardRecord>();
        private List<CardRecord> tcs = new List<CardRecord>();

        public CardManagerVM(CardManager cardManager)
        {
            CardManager = cardManager;
        }

        public CardManager CardManager { get; }

        /// <summary>The card records' source, whose LoadingStatus the page reads.</summary>
        public CardManager Records => CardManager;

        public List<CardRecord> Tonnages { get => tonnages; private set => SetProperty(ref tonnages, value); }

        public List<CardRecord> Cargos { get => cargos; private set => SetProperty(ref cargos, value); }

        public List<CardRecord> Tcs { get => tcs; private set => SetProperty(ref tcs, value); }

        /// <summary>The lists as the page gets them, each card in the page's form.</summary>
        public object GetCards(Func<CardRecord, object> convert)
            => new { Tonnage = Tonnages.Select(convert).ToList(), Cargo = Cargos.Select(convert).ToList(), Tc = Tcs.Select(convert).ToList() };

        /// <summary>Takes the card manager's current cards into the lists.</summary>
        public void UpdateCardsForApp()
        {
            Tonnages = CardManager.GetRecords(CardType.Tonnage);
            Cargos = CardManager.GetRecords(CardType.Cargo);
            Tcs = CardManager.GetRecords(CardType.Tc);
        }

        /// <summary>Reads the cards from the store again, then updates the lists.</summary>
        public void RefreshCardsForApp()
        {
            CardManager.Refresh();
            UpdateCardsForApp();
        }

        public List<CardRecord> ListCardsForApp(CardType cardType) => CardManager.GetRecords(cardType);

        public Task<ICardItem> GetCardForApp(CardType cardType, int cardId) => CardManager.GetItem(cardType, cardId);

        public Task<TonnageRecord> SaveTonnageForApp(TonnageItem item, int? index, CardMailInfo cardMailInfo, int? labelId = null)
            => CardManager.SaveTonnage(item, index, cardMailInfo, labelId);

        public Task<CargoRecord> SaveCargoForApp(CargoItem item, int? index, CardMailInfo cardMailInfo, int? labelId = null)
            => CardManager.SaveCargo(item, index, cardMailInfo, labelId);

        public Task<TcRecord> SaveTcForApp(TcItem item, int? index, CardMailInfo cardMailInfo, int? labelId = null)
            => CardManager.SaveTc(item, index, cardMailInfo, labelId);

        /// <summary>Deletes the request's cards; answers how many were deleted.</summary>
        public async Task<object> DeleteCardsForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardIdsRequest>();
            var count = await CardManager.Delete(request.Type, request.CardIds);
            UpdateCardsForApp();
            return count;
        }

        /// <summary>Copies the request's cards; answers the new cards' ids.</summary>
        public async Task<object> CopyCardsForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardIdsRequest>();
            var ids = await CardManager.Copy(request.Type, request.CardIds);
            UpdateCardsForApp();
            return ids;
        }

        /// <summary>The copy of one card as its item, or null when there is no such card.</summary>
        public async Task<ICardItem> CopyCardForApp(CardType cardType, int cardId)
        {
            var ids = await CardManager.Copy(cardType, new List<int> { cardId });
            UpdateCardsForApp();
            return ids.Count == 0 ? null : await CardManager.GetItem(cardType, ids[0]);
        }

        /// <summary>One page of the cargo cards that the request asks for.</summary>
        public SearchPage<CargoRecord> SearchCargoCardForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardSearchRequest>();
            return CardManager.Search<CargoRecord>(CardType.Cargo, request, request.RelatedMailInfo);
        }

        /// <summary>One page of the tonnage cards that the request asks for, of its vessels when it names some.</summary>
        public SearchPage<TonnageRecord> SearchTonnageCardForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardSearchRequest>();
            return CardManager.Search<TonnageRecord>(CardType.Tonnage, request, request.RelatedMailInfo, request.RelatedVesselIds);
        }

        /// <summary>One page of the TC cards that the request asks for.</summary>
        public SearchPage<TcRecord> SearchTcCardForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardSearchRequest>();
            return CardManager.Search<TcRecord>(CardType.Tc, request, request.RelatedMailInfo);
        }

        public Task EditCardItemAsync(CardType cardType, int cardId, bool starred) => CardManager.EditCardItemAsync(cardType, cardId, starred);

        public Task<List<CardLabelNode>> GetLabelList(CardType cardType) => CardManager.GetLabelList(cardType);

        public Task<int> EditLabelAsync(CardType cardType, int labelId, string name, int? parentId) => CardManager.EditLabelAsync(cardType, labelId, name, parentId);

        public Task DeleteLabel(CardType cardType, int labelId) => CardManager.DeleteLabel(cardType, labelId);

        public Task SetLabel(CardType cardType, List<int> cardIds, int? labelId) => CardManager.SetLabel(cardType, cardIds, labelId);

        /// <summary>The vessel of the user's vessel list that a new tonnage card starts from; null when there is none.</summary>
        public Task<Jaldevo.Types.Vessel> GetTonnageVessel(int vesselId) => CardManager.GetVesselInfo(vesselId);

        /// <summary>Hands the request's cards to the mail compose to be sent.</summary>
        public Task SendCardsForApp(ApiParams param)
        {
            var request = param.Data.GetValue<CardIdsRequest>();
            return CardManager.Send(request.Type, request.CardIds);
        }

        private class CardIdsRequest
        {
            public CardType Type { get; set; }
            public List<int> CardIds { get; set; } = new List<int>();
        }

        private class CardSearchRequest : CardSearchOption
        {
            public CardMailInfo RelatedMailInfo { get; set; }

            public List<int> RelatedVesselIds { get; set; }
        }
    }
}
