/*
 * Searches and ranks tonnage cards, and marks or deletes cards by id. A search first validates the
 * option, copies the request's fields onto it, then queries the card model and ranks the matches,
 * returning the ranked list with the search facets. Both delete paths send the detail window a
 * close message for each processed card.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Utils;
using Jaldevo.App.Web;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Mma;

#endregion

public partial class MmaCardController
{
    #region Apis

    internal async Task<ApiResult> SearchTonnageCards(
        MmaTonnageSearchOption option, MmaSearchRequestObj req)
    {
        // Runs before the request fields are copied onto the option, so the check sees the option
        // as passed in.
        ValidateFilterCount(option);
        ApplySearchOption(option, req);

        var tonnageCards = await CardModel.SearchTonnageCards(req);

        var criteriaList = option?.GetCriteriaList();

        // A null option, or a null criteria list, makes ranking fall back to
        // TopSixSaleDateAscForSale.
        var rankingCards = criteriaList != null
            ? await Ranking.SearchTonnageCards(tonnageCards, criteriaList)
            : await Ranking.SearchTonnageCards(tonnageCards, TonnageRanking.TopSixSaleDateAscForSale);

        var rankingCardList = rankingCards.ToList();

        return ApiResult.ResultOk(new
        {
            CardList = rankingCardList,
            Facets = tonnageCards.Facets,
        });
    }

    private void ApplySearchOption(MmaTonnageSearchOption option, MmaSearchRequestObj req)
    {
        option.CardType = req.CardType;
        option.Sorting = req.Sorting;
        option.Owner = req.Owner;
        option.DateRange = req.DateRange;
        option.Priority = req.Priority;
        option.Tags = req.Tags;
        option.Keyword = req.Keyword;
    }

    private List<(int ConditionId, bool IsExcude, TonnageThreadCriteria? Criteria)> BuildThreadCriteria(
        List<MmaCardRefObj> thread)
    {
        return thread.Select(t => (t.FilterId, t.IsExclude, t.Criteria)).ToList();
    }

    private async Task<ApiResult> SetTonnageCardsDeleted(ApiParams p)
    {
        int[] cardIds = p.GetParams<int[]>();

        foreach (var cardId in cardIds)
        {
            LanvaNo.Base.IdResult rs = await CardModel.SetCardDeleted(cardId);
            // Stops at the first failing card; earlier cards stay marked and their windows already
            // closed.
            if (rs.IsSucceed() == false) throw new ApiResultException(ApiResult.FromResult(rs));

            Platform.SendMessage("MmaDetailWindow", "Close", new
            {
                CardId = cardId,
            });
        }

        return ApiResult.ResultOk();
    }

    private async Task<ApiResult> DeleteTonnageCards(ApiParams p)
    {
        // The same params are read first as a delete type, and the Filter type hands the whole
        // request to the filter-based delete.
        if (p.GetParams<CommonDeleteType>() == CommonDeleteType.Filter)
        {
            return await DeleteTonnageCardsFromFilter(p);
        }

        int[] cardIds = p.GetParams<int[]>();

        foreach (var cardId in cardIds)
        {
            await CardModel.DeleteCard(cardId);

            Platform.SendMessage("MmaDetailWindow", "Close", new
            {
                CardId = cardId,
            });
        }

        return ApiResult.ResultOk();
    }

    #endregion
}
