using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using System.Globalization;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Card
{
    /// <summary>The card editor's state: which card, in which mode, and the handlers of its page.</summary>
    public abstract partial class BaseCardEditWindow
    {
        protected readonly CardType cardType;
        protected int cardId;

        /// <summary>"new" for a card not yet stored, else "edit".</summary>
        protected readonly string modeParam;

        private readonly AreaApiHandler areaHandler = new AreaApiHandler();
        private readonly DwtOptionApi dwtOptionHandler = new DwtOptionApi();

        protected BaseCardEditWindow(CardType cardType, int cardId)
        {
            this.cardType = cardType;
            this.cardId = cardId;
            modeParam = cardId == 0 ? "new" : "edit";
        }

        protected override string PageUrl => BuildPageUrl();

        /// <summary>The window's id in the page's address, which its requests carry back.</summary>
        protected string WindowId => GetHashCode().ToString(CultureInfo.InvariantCulture);

        /// <summary>The card requests of the page: fetching, saving and creating the card.</summary>
        protected abstract Task<ApiResult> RunCardService(ApiParams param);

        protected static ApiResult OK(object data) => ApiResult.Ok(data);

        /// <summary>True while the window is shown as a dialog.</summary>
        internal bool IsModal { get; private set; }

        public new bool? ShowDialog()
        {
            IsModal = true;
            return base.ShowDialog();
        }
    }
}
