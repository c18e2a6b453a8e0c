/*
 * Card editing for mail messages: the static entry points either bring forward a window already
 * open for the same card or create a new one, optionally as a modal dialog that edits in memory.
 * Requests from the hosted card page pass through RunCardService. It answers fetches from a held
 * item, handles creates and mail-backed saves itself, and forwards everything else to the card
 * handler. The dialog entry points set their fields before ShowDialog and read
 * cardHandler.CardItem only after a true result.
 */
using LanvaNo.Types.Card;
using Jaldevo.App.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaNo.Web.Apps.Card;
using LanvaNo.Windows.Card.Model;
using LanvaNo.Web;
using System.Linq;

namespace LanvaNo.Windows.Card
{
    public partial class CardEditWindow : BaseCardEditWindow
    {
        protected override string CardSource => "mail_message";

        protected override void AddUrlParams(Dictionary<string, string> urlParams)
        {
            // An unset id is sent as an empty string rather than left out, so each key is always
            // present; labelId 5 gives "5", null gives "".
            urlParams["label_id"] = labelId.HasValue ? $"{labelId}" : string.Empty;
            urlParams["vessel_id"] = vesselId.HasValue ? $"{vesselId}" : string.Empty;
            // Only true is written out; false sends an empty string.
            urlParams["allow_create_vessel"] = allowCreateVessel ? "true" : string.Empty;
        }

        public static void Open(CardType cardType, int cardId, int? labelId = null, int? vesselId = null, System.Windows.Window owner = null)
        {
            // If a window for this card is already open, it is activated, and the labelId,
            // vesselId and owner passed here are ignored.
            var editWindow = FindOpenedEditWindow(cardType, cardId);
            if (editWindow != null)
            {
                editWindow.Activate();
                return;
            }

            new CardEditWindow(cardType, cardId, labelId, vesselId, owner).Show();
        }

        public static ICardItem OpenWithItemAsDialog(ICardItem item, System.Windows.Window owner = null)
        {
            var window = CreateWithItemAsDialog(item, owner);
            // Set before ShowDialog so that RunCardService sees it from the first request.
            window.inMemoryEdit = true;
            bool? dialogResult = window.ShowDialog();
            // Returns null when the dialog ends with false or no result.
            return dialogResult.HasValue && dialogResult.Value ? window.cardHandler.CardItem : null;
        }

        public static CardEditDialogResult OpenWithItemAsDialog(
            ICardItem item,
            CardMailInfo mailInfo,
            bool allowCreateVessel,
            System.Windows.Window owner = null
        )
        {
            var window = CreateWithItemAsDialog(item, owner);
            window.saveMailInfo = mailInfo;
            window.allowCreateVessel = allowCreateVessel;
            window.inMemoryEdit = true;

            bool? dialogResult = window.ShowDialog();
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                return null;
            }

            var result = new CardEditDialogResult();
            result.MailAttachment = window.cardHandler.CardItem;
            // Tells the caller whether its attachment list should be reloaded.
            result.NeedReloadAttachments = window.HasAttachmentChanged;
            return result;
        }

        private static CardEditWindow FindOpenedEditWindow(CardType cardType, int cardId)
        {
            // Only windows of this class count, matched by both card type and id; the first match
            // wins.
            return System.Windows.Application.Current.Windows.OfType<CardEditWindow>().FirstOrDefault(x => x.cardType == cardType && x.cardId == cardId);
        }

        private CardEditWindow(
            CardType cardType,
            int cardId,
            int? labelId,
            int? vesselId,
            System.Windows.Window owner
        ) : base(cardType, cardId)
        {
            this.labelId = labelId;
            this.vesselId = vesselId;

            // Falls back to the main window when no owner is given.
            Owner = owner ?? App.MainWindowInstance;
        }

        protected override async Task<ApiResult> RunCardService(ApiParams param)
        {
            var apiMethod = param.GetValue<string>("api_method");

            // While an item is held, fetch requests are answered from it without calling the
            // service; the item is also replaced after saves and creates below.
            if (initialItem != null && IsCardFetch(apiMethod))
            {
                return new ApiResult(cardHandler.CreateCardData(initialItem));
            }

            // Only create requests, and save requests when mail info is given, made during an
            // in-memory edit go past this point; every other request goes to the card service.
            if (!inMemoryEdit || !(IsCardCreate(apiMethod) || (saveMailInfo != null && IsCardSave(apiMethod))))
            {
                return await cardHandler.RunCardService(param);
            }

            // A save with mail info goes to the mail backend, and the saved item becomes the one
            // later fetches return.
            if (saveMailInfo != null && IsCardSave(apiMethod))
            {
                var cardItem = await cardHandler.SaveMailCardItemToOAS(param, mailBackendClient, saveMailInfo);
                initialItem = cardItem;
                return new ApiResult(cardHandler.CreateCardData(CurrentItem));
            }

            // A create still runs the card service. The new id is then parsed from its data and
            // the full item is loaded from the mail backend, while the original service result is
            // returned unchanged.
            var serviceResult = await cardHandler.RunCardService(param);
            var createdItem = await mailBackendClient.LoadCardItem(CardApiHandler.ParseCardId(serviceResult.Data));
            initialItem = createdItem;
            return serviceResult;
        }

        private static bool IsCardFetch(string apiMethod)
        {
            // Method names are compared exactly and case-sensitively.
            return apiMethod.Equals("label.card.fetch")
                || apiMethod.Equals("vessel.card.fetch")
                || apiMethod.Equals("employee_or_company.card.fetch")
                || apiMethod.Equals("card_common.card.fetch")
                || apiMethod.Equals("chat.card.fetch")
                || apiMethod.Equals("mail.card.fetch")
                || apiMethod.Equals("fms_table.card.fetch");
        }

        private static bool IsCardSave(string apiMethod)
        {
            return apiMethod.Equals("label.card.save")
                || apiMethod.Equals("vessel.card.save")
                || apiMethod.Equals("employee_or_company.card.save")
                || apiMethod.Equals("card_common.card.save")
                || apiMethod.Equals("fms_table.card.save");
        }

        /// <summary>
        /// Only mail and board creates count as create requests.
        /// </summary>
        private static bool IsCardCreate(string apiMethod)
        {
            return apiMethod.Equals("mail.card.create")
                || apiMethod.Equals("board.card.create");
        }

        private static Task<ICardItem> LoadCardItem(CardType cardType, int cardId)
        {
            // Uses the same "mail_message" source as CardSource.
            var handler = new CardApiHandler("mail_message");
            return handler.LoadCardItem(cardType, cardId);
        }

        internal override void ApplyCloseRequest(CloseEditRequestObj body)
        {
            // A close request only applies its return value here.
            ApplyReturnValue(body.ReturnValue);
        }
    }
}
