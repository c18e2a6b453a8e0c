/*
 * Serves three card-search endpoints, each sending a request through ManagerVM and wrapping the
 * result in a success ApiResult. SearchCargoCard turns a cargo filter into a search option,
 * fetches one page and copies its cards and counts into a result object. FilterCard picks one of
 * four page fetchers from a card-type string, passing shared selection options and a page size.
 * SearchTonnageHistoryVessel builds a history filter and returns the found vessels with a flag
 * saying whether more remain.
 */
using Jaldevo.App.Web;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Mma.Records.Tc;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class MmaCardController
{
    public async Task<ApiResult> SearchCargoCard(CargoFilter filter, MmaSearchRequestObj request)
    {
        // The filter and request are merged into one option by CreateCargoSearchOption before any
        // data is fetched.
        var searchOption = CreateCargoSearchOption(filter, request);

        var cardPage = await ManagerVM.GetCargoCardPage(searchOption);
        var searchResultObj = new MmaSearchResultObj<MmaCargoCardObj>();
        // Each record is mapped through MmaCargoCardObj.From, and ToList runs the mapping right
        // away.
        searchResultObj.CardList = cardPage.Items.Select(MmaCargoCardObj.From).ToList();
        searchResultObj.SearchText = cardPage.SearchText;
        // TotalCount is taken from the page's DbCount, while FoundCount is copied from its own
        // count, so the two can differ.
        searchResultObj.TotalCount = cardPage.DbCount;
        searchResultObj.FoundCount = cardPage.FoundCount;

        return ApiResult.CreateSuccessResult(searchResultObj);
    }

    public async Task<ApiResult> FilterCard(ApiParams apiParams)
    {
        MmaFilterCardsRequestObj requestObj = apiParams.GetRequest<MmaFilterCardsRequestObj>();

        MmaManagerVM.CardSelectionSearchOptions cardSelectionSearchOptions = new MmaManagerVM.CardSelectionSearchOptions {
            CargoStatus = requestObj.CargoStatus,
            ConsignmentStatus = requestObj.ConsignmentStatus,
            LimitCompanyNo = requestObj.LimitCompanyNo,
            ChannelType = requestObj.ChannelType
        };
        // A missing page size becomes 0 and is passed on unchanged.
        int? num = requestObj.SearchPageSize;
        int pageSize = num.GetValueOrDefault();
        string searchCardType = requestObj.SearchCardType;
        // Matching is exact and case-sensitive, so a value such as "tonnage" matches no branch. A
        // null type also fails every test and reaches the exception.
        if (searchCardType != "TONNAGE") {
            if (searchCardType != "CARGO") {
                if (searchCardType != "TC")
                {
                    if (searchCardType != "SERVICE") {
                        throw new Exception("SearchCardType expects TONNAGE, CARGO or TC");
                    }
                    // SERVICE pages hold tonnage records and are mapped with the tonnage card
                    // mapper.
                    MmaManagerVM.CardSelectionPage<MmaTonnageRecordWithMail> cardSelectionPage2 = await ManagerVM.GetServiceCardPage(pageSize, cardSelectionSearchOptions);

                    return ApiResult.CreateSuccessResult(ToCardSelectionPageObj(cardSelectionPage2, MmaTonnageCardObj.From));
                }
                MmaManagerVM.CardSelectionPage<MmaTcRecordWithMail> cardSelectionPage3 = await ManagerVM.GetTcCardPage(pageSize, cardSelectionSearchOptions);

                return ApiResult.CreateSuccessResult(ToCardSelectionPageObj(cardSelectionPage3, MmaTcCardObj.From));
            }
            MmaManagerVM.CardSelectionPage<MmaCargoRecordWithMail> cardSelectionPage4 = await ManagerVM.GetCargoCardPage(pageSize, cardSelectionSearchOptions);

            return ApiResult.CreateSuccessResult(ToCardSelectionPageObj(cardSelectionPage4, MmaCargoCardObj.From));
        }
        MmaManagerVM.CardSelectionPage<MmaTonnageRecordWithMail> cardSelectionPage5 = await ManagerVM.GetTonnageCardPage(pageSize, cardSelectionSearchOptions);

        return ApiResult.CreateSuccessResult(ToCardSelectionPageObj(cardSelectionPage5, MmaTonnageCardObj.From));
    }

    public async Task<ApiResult> SearchTonnageHistoryVessel(ApiParams apiParams)
    {
        MmaHistoryVesselSearchRequestObj requestObj = apiParams.GetRequest<MmaHistoryVesselSearchRequestObj>();
        // Only these four request fields go into the filter. The company-name clue and the date
        // range are passed separately to the fetch.
        TonnageHistoryFilter filter = new TonnageHistoryFilter {
            Turn = requestObj.Turn,
            VesselName = requestObj.VesselName,
            DomesticVessel = requestObj.DomesticVessel,
            OriMailName = requestObj.OriMailName
        };

        (List<TonnageHistoryVesselData> list, var remainNextPage) = await ManagerVM.GetTonnageHistoryVesselDataAsync(filter, requestObj.QuickCompanyNameClue, requestObj.DateTimeRange);
        MmaHistorySearchResultObj<MmaHistoryVesselObj> vesselSearchResult = new MmaHistorySearchResultObj<MmaHistoryVesselObj>();
        vesselSearchResult.HistoryList = list.Select(MmaHistoryVesselObj.From).ToList();
        // RemainNextSearch is set from the second tuple value returned by the fetch.
        vesselSearchResult.RemainNextSearch = remainNextPage;

        return ApiResult.CreateSuccessResult(vesselSearchResult);
    }
}
