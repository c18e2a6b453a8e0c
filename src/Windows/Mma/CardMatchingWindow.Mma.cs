using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The card whose matching cards the window lists, and who answers the page's card requests.</summary>
    public partial class CardMatchingWindow
    {
        private readonly Func<ApiParams, IMessageHost, Task<ApiResult>> cardActionRunner;
        private string cardType;
        private int cardId;

        private CardMatchingWindow(string cardType, int cardId, Window owner, Func<ApiParams, IMessageHost, Task<ApiResult>> cardActionRunner)
        {
            this.cardType = cardType;
            this.cardId = cardId;
            this.cardActionRunner = cardActionRunner;
            Owner = owner;
            ViewModel.BunkerPricesChanged += ViewModel_BunkerPricesChanged;
            ViewModel.TonnageThreadCriteriaChanged += ViewModel_TonnageThreadCriteriaChanged;
        }
    }

    /// <summary>The messages that the MMA windows post to their pages.</summary>
    internal static class MmaManagerMessageType
    {
        public const string SetClickedCard = "setClickedCard";
    }

    internal static class MessageType
    {
        public const string ClickCard = "clickCard";
    }

    internal static class GlobalStateNotify
    {
        public const string BunkerPricesChanged = "bunkerPricesChanged";
        public const string TonnageThreadCriteriaChanged = "tonnageThreadCriteriaChanged";
    }

    internal static class SMApp
    {
        /// <summary>Runs the action on the UI thread.</summary>
        public static void Dispatch(Action action) => Application.Current.Dispatcher.Invoke(action);
    }

    internal static class MmaPageMessages
    {
        /// <summary>Posts a message of the type, with its data, to the window's page.</summary>
        public static void PostMessageToPage(this ApiWindowBase window, string messageType, object data)
            => window.PostMessage(JsonConvert.SerializeObject(new { type = messageType, data }));
    }
}
