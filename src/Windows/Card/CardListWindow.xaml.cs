/*
 * Lets the user pick cards in a modal window that hosts the card manager control. The control's
 * CardsSelected event stores the chosen cards in SelectedCardItems and sets DialogResult to true.
 * SelectionCanceled sets it to false. The caller reads SelectedCardItems only after a true result.
 */
using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Types.Card;
using System.Windows;


namespace LanvaNo.Windows.Card
{
    /// <summary>
    /// 名片列表窗口
    /// </summary>
    public partial class CardListWindow : BaseWindow
    {
        public System.Collections.Generic.List<ICardItem> SelectedCardItems {get; private set;}

        /// <summary>
        /// 初始化名片列表窗口
        /// </summary>
        public CardListWindow(WindowPosition position)
        {
            InitializeComponent();
            this.MinSize = new Size(InitSize.Width, InitSize.Height);



            // Subscribing has to come after InitializeComponent, because the named control cmcCard
            // is only assigned there.
            cmcCard.CardsSelected += this.CardManagerControl_CardsSelected;
            cmcCard.SelectionCanceled += this.CardManagerControl_SelectionCanceled;

            this.Position = position;
        }



        private void BwCardList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.WhenWindowSizeChanged();
        }


        /// <summary>
        /// 选择名片回调
        /// </summary>
        private void CardManagerControl_CardsSelected(System.Collections.Generic.List<ICardItem> cardItems)
        {
            // Until this runs, SelectedCardItems stays null, so after a cancel it is still null.
            this.SelectedCardItems = cardItems;
            this.DialogResult = true;
        }


        /// <summary>
        /// 取消选择回调
        /// </summary>
        private void CardManagerControl_SelectionCanceled()
        {
            this.DialogResult = false;
        }

    }
}
