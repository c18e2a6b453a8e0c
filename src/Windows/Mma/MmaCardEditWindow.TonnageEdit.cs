/*
 * Provides the modal edit window for MMA cards. It fixes the card source and sends every card
 * service request to an MmaApiHandler created in the constructor. Because the constructor is
 * private, OpenAsDialog is the only way to create the window from outside the class.
 */
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Card;
using LanvaNo.Window;
using LanvaNo.Windows.Card;

namespace LanvaNo.Windows.Mma
{
    public class MmaCardEditWindow : BaseCardEditWindow
    {
        protected override string CardSource => HandlerConst.MMA_CARD_EDIT_CONTROL;

        public static bool OpenAsDialog(CardType cardType, int cardId, Window owner)
        {
            var result = new MmaCardEditWindow(cardType, cardId, owner).ShowDialog();
            // ShowDialog can return null, and that is treated the same as not confirmed.
            return result ?? false;
        }

        private MmaCardEditWindow(CardType cardType, int cardId, Window owner) : base(cardType, cardId)
        {

            mmaHandler = new MmaApiHandler();
            Title = cardType == CardType.Tonnage ? MmaStringLoc.Oversea : MmaStringLoc.Korea;
            TitleTextBlock.Text = cardType == CardType.Tonnage ? HandlerConst.GROUND_TONNAGE_OVERSEA : HandlerConst.GROUND_TONNAGE_DOMESTIC;
            Owner = owner;
        }

        protected override Task<ApiResult> RunCardService(ApiParams param)
        {
            return mmaHandler.RunCardApi(param);
        }
    }
}
