/*
 * Opens the base card editor as a dialog for an AIS vessel card or an AIS port card. Titles are
 * chosen by whether the card type is Vessel, and every card service call is forwarded to
 * MmaManagerVM.BindMethods.
 */
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Windows.Card;

namespace LanvaNo.Windows.Mma
{
    public partial class MmaCardEditWindow : BaseCardEditWindow
    {
        protected string CardSource => "mma.cardedit";
        /// <summary>
        /// A null dialog result is reported as false.
        /// </summary>
        public static bool OpenAsDialog(CardType cardType, int cardId, Window owner)
            => (new MmaCardEditWindow(cardType, cardId, owner).OpenAsDialog() ?? false);

        private MmaCardEditWindow(CardType cardType, int cardId, Window owner) : base(cardType, cardId)
        {
            mmaHandler = new MmaManagerVM();
            Title = cardType is CardType.Vessel ? Message.Properties.Resources.Ais_VesselCardTitle : Message.Properties.Resources.Ais_ShortCardTitle;
            CardTitle = cardType is CardType.Vessel ? "AIS선박카드" : "AIS항만카드";
            Owner = owner;
        }

        protected override Task<ApiResult> RunCardService(ApiParams param) => mmaHandler.BindMethods(param);
    }
}
