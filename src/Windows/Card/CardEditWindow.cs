/*
 * Shows a card edit window, either as a non-modal window reused per card type and id, or as a
 * modal dialog that edits a given item and returns it. The static openers build the window through
 * the private constructor and set the dialog fields (inMemoryEdit, initialItem, saveMailInfo,
 * allowCreateVessel) before it is shown. RunCardService routes each API call by action name:
 * fetches are answered from initialItem when one exists, in-memory saves and creates go through
 * CardHandler and write the result back with ApplyCardItem, and every other call goes straight to
 * CardHandler.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Card;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Card
{
    /// <summary>
    /// 구조화된 화물 정보 등록 창
    /// </summary>
    public partial class CardEditWindow : BaseCardEditWindow
    {
        protected string CardSource
        {
            get
            {
                return Jaldevo.App.Security.Site.GetLightChargeSiteUrl("MsgHtml/RichEdit.html");
            }
        }
        protected override void AddUrlParams(System.Collections.Generic.Dictionary<string, string> urlParams)
        {
            // GetValueOrDefault turns null into 0, so null and 0 both give an empty value; a
            // labelId of 7 gives "label-id7".
            urlParams["label-id"] = labelId.GetValueOrDefault() == 0 ? string.Empty : $"label-id{labelId}";
            // Null and 0 both give an empty value; a vesselId of 12 gives "vessel-id12".
            urlParams["vessel-id"] = vesselId != null && vesselId != 0 ? $"vessel-id{vesselId}" : string.Empty;
            urlParams["vessel-editable"] = allowCreateVessel ? "vessel-editable" : string.Empty;
        }

        /// <summary>
        /// 창 열기
        /// </summary>
        /// <param name="cardType">카드 구분</param>
        /// <param name="cardId">카드 아이디</param>
        /// <param name="labelId">양식 아이디</param>
        /// <param name="vesselId">선박 아이디</param>
        /// <param name="owner">부모 창 (생략 시 메인 창)</param>
        public static void Open(CardType cardType, int cardId, int? labelId = null, int? vesselId = null, Window owner = null)
        {
            // A card that is already open is brought forward instead of opening a second window
            // for it.
            var editWindow = FindOpenedEditWindow(cardType, cardId);
            if (editWindow != null)
            {
                editWindow.Activate();

                // A minimized window comes back maximized, not in the state it had before.
                if (editWindow.WindowState == WindowState.Minimized)
                    editWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                new CardEditWindow(cardType, cardId, labelId, vesselId, owner).Show();
            }
        }

        /// <summary>
        /// 카드 창 열기 ( 결과 반환 목적 )
        /// </summary>
        /// <param name="item">기초가 될 카드 아이템</param>
        /// <param name="owner">부모 창 (생략 시 메인 창)</param>
        /// <returns>등록된 카드 아이템</returns>
        public static ICardItem OpenWithItemAsDialog(ICardItem item, Window owner = null)
        {
            // labelId 0 and a null vesselId both produce empty URL parameters in AddUrlParams.
            var editWindow = new CardEditWindow(item.Type, item.Id, 0, null, owner);

            // 입력에만 목적
            editWindow.inMemoryEdit = true;
            editWindow.initialItem = item;

            // ShowDialog returns a bool?, so only an explicit false returns null; true or null
            // goes on to read the item.
            if (editWindow.ShowDialog() is false)
                return null;

            return editWindow.GetCardItem();
        }

        /// <summary>
        /// 카드 창 열기 - 메일 발신 정보 포함( 결과 반환 목적 )
        /// </summary>
        /// <param name="item">기초가 될 카드 아이템</param>
        /// <param name="owner">부모 창 (생략 시 메인 창)</param>
        /// <param name="mailInfo">카드 메일 발신 정보</param>
        /// <returns>등록된 카드 아이템</returns>
        public static CardEditDialogResult OpenWithItemAsDialog(ICardItem item, CardMailInfo mailInfo, bool allowCreateVessel, Window owner = null)
        {
            var editWindow = new CardEditWindow(item.Type, item.Id, 0, null, owner);

            // 입력에만 목적
            editWindow.inMemoryEdit = true;
            editWindow.initialItem = item;
            // A non-null saveMailInfo sends create calls down the mail branch of RunCardService.
            editWindow.saveMailInfo = mailInfo;
            editWindow.allowCreateVessel = allowCreateVessel;

            if (editWindow.ShowDialog() is false)
                return null;

            var result = new CardEditDialogResult();
            result.Item = editWindow.GetCardItem();
            // The raw response data is returned along with the item, so callers can read both.
            result.ResponsedData = editWindow.ResponsedCardData;

            return result;
        }

        /// <summary>
        /// 열려 있는 구조화된 화물 정보 카드 창 찾기
        /// </summary>
        /// <param name="cardType">카드 구분</param>
        /// <param name="cardId">카드 아이디</param>
        /// <returns>창 핸들러</returns>
        private static CardEditWindow FindOpenedEditWindow(CardType cardType, int cardId)
        {
            // An id of 0 never matches an open window, so each new card gets its own window.
            if (cardId == 0)
                return null;

            // Windows that are still listed but already closed are skipped.
            return System.Windows.Application.Current.Windows.OfType<CardEditWindow>()
                .FirstOrDefault(x => x.cardType == cardType && x.cardId == cardId && x.IsClosed is false);
        }

        /// <summary>
        /// Each window has its own handler. LoadCardItem creates a separate one.
        /// </summary>
        private CardHandler cardHandler = new CardHandler();

        /// <summary>
        /// 창 생성.
        /// </summary>
        /// <param name="cardType">화물 카드 분류. Shipment - 선적용 화물, Reservation - 예약용 화물</param>
        private CardEditWindow(CardType cardType, int cardId, int? labelId, int? vesselId, Window owner) : base(cardType, cardId)
        {
            this.cardId = cardId;
            this.labelId = labelId;
            this.vesselId = vesselId;
            // Without an owner, the window is owned by the main window.
            Owner = owner ?? LanvaNo.Managers.AppWindowManager.MainWindow;
        }

        protected override async Task<ApiResult> RunCardService(ApiParams param)
        {
            // A null action becomes empty, matches none of the checks below, and falls through to
            // the plain API call.
            var apiMethod = param.Action ?? string.Empty;
            // The fetch check runs first. With an initialItem, fetches never reach the server and
            // return a copy built from that item.
            if (initialItem != null && IsCardFetch(apiMethod))
                return OK(cardHandler.GetItemByApi(initialItem));

            if (inMemoryEdit && (IsCardSave(apiMethod) || IsCardCreate(apiMethod)))
            {
                if (saveMailInfo != null && IsCardCreate(apiMethod))
                {
                    // Create with mail info sends the current item and mail info. The reply is
                    // applied, and the response is rebuilt from the item after that update.
                    var resultItem = await cardHandler.UpdateByApi(param, GetCardItem(), saveMailInfo);

                    ApplyCardItem(resultItem);
                    return OK(CardGridFormatter.GetCardDataFormatted(GetCardItem()));
                }

                // Other in-memory saves and creates call the API, then reload the card by the id
                // it returns, so the window holds the stored copy.
                var result = await cardHandler.GetItemByApi(param);
                var savedItem = await LoadCardItem(cardType, result.Item.Id);

                ApplyCardItem(savedItem);
                return result;
            }

            return await cardHandler.GetItemByApi(param);
        }

        private static bool IsCardFetch(string apiMethod)
        {
            // Action names are matched against the ICardApi member names through nameof, so they
            // follow renames of those members.
            return apiMethod == nameof(ICardApi.GetCard)
                || apiMethod == nameof(ICardApi.GetCardPagingList)
                || apiMethod == nameof(ICardApi.GetPagingList)
                || apiMethod == nameof(ICardApi.GetCardsByDateRange)
                || apiMethod == nameof(ICardApi.GetCardAndDetailDataForEdit)
                || apiMethod == nameof(ICardApi.GetCardDetailData);
        }

        private static bool IsCardSave(string apiMethod)
        {
            return apiMethod == nameof(ICardApi.UpdateCard)
                || apiMethod == nameof(ICardApi.UpdateCardAndSendMail)
                || apiMethod == nameof(ICardApi.UpdateCardAndDetailData);
        }

        private static bool IsCardCreate(string apiMethod)
        {
            return apiMethod == nameof(ICardApi.CreateCard)
                || apiMethod == nameof(ICardApi.CreateCardAndSendMail);
        }

        private static Task<ICardItem> LoadCardItem(CardType cardType, int cardId)
        {
            return new CardHandler().GetItem(cardType, cardId);
        }

        internal override void ApplyCloseRequest(CloseEditRequestObj body)
        {
            // Whether the window really closes depends on the AllowClose flag sent in the request.
            CloseInternal(body.AllowClose);
        }
    }
}
