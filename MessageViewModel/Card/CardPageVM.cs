using System;

namespace LanvaNo.ViewModel.Card
{
    /// <summary>
    /// The card page: its card manager view model, and the way its requests reach the view
    /// models' thread.
    /// </summary>
    public class CardPageVM
    {
        public CardPageVM(CardManagerVM cardManagerVM, IUIDispatcher invokeVM)
        {
            CardManagerVM = cardManagerVM;
            InvokeVM = invokeVM;
        }

        public CardManagerVM CardManagerVM { get; }

        public IUIDispatcher InvokeVM { get; }

        /// <summary>The card lists, loaded into the view model when first asked for, each card in the page's form.</summary>
        public object GetCardsForApp(Func<LanvaNo.Card.Records.CardRecord, object> convert)
        {
            CardManagerVM.UpdateCardsForApp();
            return CardManagerVM.GetCards(convert);
        }
    }

    public static class UIDispatcherExtensions
    {
        /// <summary>Runs the function through the dispatcher and hands back its result.</summary>
        public static T Invoke<T>(this IUIDispatcher dispatcher, Func<T> function)
        {
            T result = default;
            dispatcher.Invoke(() => result = function());
            return result;
        }
    }
}
