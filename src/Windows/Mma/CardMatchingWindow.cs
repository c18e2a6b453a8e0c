/*
 * Hosts a web page for matching a selected card, and the static Open, ChangeCard and CloseOpened
 * calls act on the first visible window of this type rather than starting another one. The card
 * type and id go into the page URL when it is built, and later card changes reach the page as
 * SetClickedCard messages. The page calls back through InvokeApi: three commands run on this
 * window's dispatcher, and every other command goes to the runner passed to Open, with this window
 * as host. Bunker price and tonnage criteria changes from the shared view model are relayed to the
 * page until the window closes.
 */
namespace LanvaNo.Windows.Mma
{
	using Jaldevo.App.Data;
	using Jaldevo.App.Web;
	using Jaldevo.App.Windows;
	using LanvaNo.Constants;
	using LanvaNo.Model.Mma;
	using LanvaNo.ViewModel.Mma;
	using LanvaNo.Web.Apps.Mma;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Threading;

	public partial class CardMatchingWindow : ApiWindowBase, IMessageHost
	{
		#region Public

		public string CardType => cardType;
		public int CardId => cardId;
		/// <summary>
		/// A shared singleton, so every window of this type reads and listens to the same view
		/// model.
		/// </summary>
		MmaManagerVM ViewModel => MmaManagerVM.Instance;

		#region IMessageHost

		public Window HostWindow => this;

		#endregion // IMessageHost

		#endregion // Public

		#region Protected

		#region IMessageHost

		protected override string PageUrl => BuildPageUrl();

		#endregion // IMessageHost

		#endregion // Protected

		#region Metohs

		#region Privates

		private string BuildPageUrl()
		{
			var host = WebUrlOption.Instance;
			var appName = AppPackages.MmaManager.Host;
			var appKey = MessageHandler.BuildAppKeyString(this);
            var query = new Dictionary<string, string>();
			// The page is told whether the app is on a local or a remote connection, and it
			// receives the card fields as they are when the URL is built.
			query.Add(WebUrlOption.UrlParams.Host, AppStateHandler.ConnectState.IsLocalConnected() ? WebUrlOption.UrlParams.Local : WebUrlOption.UrlParams.Remote);
            query.Add(WebUrlOption.UrlParams.CardType, cardType);
            query.Add(WebUrlOption.UrlParams.CardId, cardId.ToString());

			return PageUrlBuilder.Build(host, appName, appKey, query);
		}

		private static CardMatchingWindow FindOpenedWindow()
		{
			// 현재 떠있는 CardMatchingWindow들만 리턴
			return Application.Current.Windows.OfType<CardMatchingWindow>()
				.FirstOrDefault(x => x.IsVisible);
		}

		/// <summary>
		/// Posts to the page only when something changed. Moving from (A, 1) to (B, 1) takes the
		/// first branch and stores both fields; (A, 1) to (A, 2) takes the second; (A, 1) to (A, 1)
		/// sends nothing.
		/// </summary>
		private void SetCard(string cardType, int cardId)
		{
			if (this.cardType != cardType)
			{
				this.cardType = cardType;
				this.cardId = cardId;

				this.PostMessageToPage(
					MmaManagerMessageType.SetClickedCard,
					new MmaCardKeyObj
					{
						CardType = cardType,
						CardId = cardId
					});
				return;
			}

			if (this.cardId != cardId)
			{
				this.cardId = cardId;

				this.PostMessageToPage(
					MmaManagerMessageType.SetClickedCard,
					new MmaCardKeyObj
					{
						CardType = cardType,
						CardId = cardId
					});
				return;
			}
		}

		public static void Open(
			string cardType,
			int cardId,
			Window owner,
			Func<ApiParams, IMessageHost, Task<ApiResult>> cardActionRunner)
		{
			var openedWindow = FindOpenedWindow();
			if (openedWindow != null)
			{
				// Reusing the window only updates its card and brings it forward, so the owner and
				// runner of this call are ignored and the first window's runner stays in use.
				openedWindow.SetCard(cardType, cardId);
				openedWindow.Show();
				openedWindow.Activate();
				return;
			}

			new CardMatchingWindow(cardType, cardId, owner, cardActionRunner).Show();
		}

		public static void ChangeCard(string cardType, int cardId)
		{
			var openedWindow = FindOpenedWindow();
			if (openedWindow == null)
				return;
			
			openedWindow.SetCard(cardType, cardId);
		}

		public static void CloseOpened()
		{
			var openedWindow = FindOpenedWindow();
			if (openedWindow == null)
				return;

			openedWindow.Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Detaching from the singleton's events stops it from keeping this closed window
			// referenced and from posting to a closed page.
			ViewModel.BunkerPricesChanged -= ViewModel_BunkerPricesChanged;
			ViewModel.TonnageThreadCriteriaChanged -= ViewModel_TonnageThreadCriteriaChanged;

			base.OnClosed(e);
		}

		private void ViewModel_BunkerPricesChanged()
		{
			PostMessage(GlobalStateNotify.BunkerPricesChanged);
		}

		private void ViewModel_TonnageThreadCriteriaChanged(object sender, EventArgs e)
		{
			PostMessage(GlobalStateNotify.TonnageThreadCriteriaChanged);
		}

		public void PostMessage(string messageType, object data = null)
		{
			// Goes through SMApp.Dispatch so that the event handlers above can call it without
			// posting to the page directly.
			SMApp.Dispatch(() => this.PostMessageToPage(messageType, data));
		}

		public override Task<ApiResult> InvokeApi(ApiParams param)
		{
			switch (param.Command())
			{
				case Command.MatchingCardReady:
					// Dispatcher.Invoke runs the handler synchronously on the window's dispatcher
					// and returns the handler's task.
					return Dispatcher.Invoke(MatchingCardReady, DispatcherPriority.Normal);

				case Command.ToEstimator:
					return Dispatcher.Invoke(() => ToEstimator(param), DispatcherPriority.Normal);

				case Command.ToDistance:
					return Dispatcher.Invoke(() => ToDistance(param), DispatcherPriority.Normal);
			}

			// Every command not matched above, including unknown ones, is left to the runner given
			// at construction.
			return cardActionRunner(param, this);
		}

		/// <summary>
		/// Answers the page's ready signal by sending it the current card, covering a card set
		/// before the page could receive messages, and the matching ranges of the options.
		/// </summary>
		private Task<ApiResult> MatchingCardReady()
		{
			this.PostMessageToPage(
				MessageType.ClickCard,
				new MmaCardKeyObj
				{
					CardType = cardType,
					CardId = cardId
				});
			var ranges = ViewModel.GetMatchingRanges();
			return Task.FromResult(ApiResult.Success(new MmaMatchingCardObj { CardType = cardType, DwtOrQuantityRange = ranges.DwtOrQuantityRange, DateRange = ranges.DateRange }));
		}

		private Task<ApiResult> ToEstimator(ApiParams param)
		{
			return OpenMatchedData(param, MamdProgram.EstimatorForMatching, ViewModel.LoadEstimatorMamdData);
		}

		private Task<ApiResult> ToDistance(ApiParams param)
		{
			return OpenMatchedData(param, MamdProgram.DistanceForMatching, ViewModel.LoadMamdData);
		}

		private async Task<ApiResult> OpenMatchedData(
            ApiParams param, 
            MamdProgram program, 
            Func<string, int, IEnumerable<(string, int)>, Task<MamdData>> loadMamdData)
		{
			var data = param.To<MmaMatchedDataRequestObj>();
			// A refused program or card count still returns success, so the page cannot tell a
			// refusal from an open.
			if (!program.CheckSupported(this))
				return ApiResult.Success();

			if (!program.CheckCardCount(this, data.Identifies().Count))
				return ApiResult.Success();

			// A missing shipyard key is sent as 0; each identified card is passed to the loader as
			// a (type, id) pair.
			program.Open(await loadMamdData(data.ImoNo, data.ShipyardKey ?? 0, data.Identifies().Select(card => (card.CardType, card.CardId))));

			return ApiResult.Success();
		}
		#endregion // Privates

		#endregion // Methods
	}
}
