using LanvaNo.Types;
using LanvaNo.ViewModel.Card;

public partial class MmaCardController
{
    /// <summary>Whether the cards that the MMA tab shows are loading, loaded or failed (the card manager's).</summary>
    internal LoadingStatus LoadingStatus => MessagesExtension.GetService<CardPageVM>().CardManagerVM.CardManager.LoadingStatus;
}

