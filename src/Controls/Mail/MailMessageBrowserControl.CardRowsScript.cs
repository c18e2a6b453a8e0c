/*
 * Builds tonnage, cargo and TC cards from rows that the embedded page's script reports for one
 * message section, and supplies helpers for card windows, card-manager navigation and context-menu
 * response objects. Each Create*CardFromContent method asks the page for the section's rows as a
 * JSON list of strings, adds an item for each row not already found in a lazily created
 * RefreshData, sorts the items and stamps section, card id, context, time and hashes before
 * passing the data to RefreshContentCard. Section ids are derived from the message's MD5 hash, so
 * one message yields the same id for script calls and for CardSynchronization registration. Card
 * lookups go through the main window's request provider, keyed by the message's section card id.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Jaldevo.App.Web;
using LanvaNo.ViewModel;
using LanvaNo.Logic;
using Microsoft.Win32;
using Jaldevo.Data.Database;
using LanvaNo.Controls.Mail.ViewModels;
using LanvaNo.Models;
using LanvaNo.Models.Message;
using LanvaNo.Modules;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Drag;
using LanvaNo.Types.Mail;
using LanvaNo.Windows;
using Jaldevo.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
	public partial class MailMessageBrowserControl : MessageBrowserControl
	{
		public event EventHandler<MessageBaseVM>? DropdownMenuRequested;
		public event EventHandler<MessageBaseVM>? MoveToRelatedThreadRequested;

		#region create Tonnage, Cargo, Tc Card

		/// <summary>
		/// The returned task finishes only after RefreshContentCard's task, because Unwrap flattens
		/// the Task&lt;Task&gt; produced by ContinueWith. With no rows, data stays null and null is
		/// passed to RefreshContentCard.
		/// </summary>
		internal Task CreateTonnageCardFromContent(MessageBaseVM messageVM, string content)
		{
			// Captured by the continuation and created only when the first row arrives, so an
			// empty row list leaves it null.
			RefreshData? data = null;

			return ExecJsScript3("getTonnageRows", new { sectionId = this.GetSectionId(messageVM) })
				.ContinueWith(x =>
				{
					// Reading Result on a faulted script task throws, which faults the task this
					// method returns.
					string rowsJsonStr = x.Result;
					// A null or empty script result, or JSON that deserializes to null, becomes an
					// empty list. For example, the result ["r1","r2"] gives two row strings.
					List<string> rowsJsonList = string.IsNullOrEmpty(rowsJsonStr) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(rowsJsonStr) ?? new List<string>();

					foreach (string rowJsonStr in rowsJsonList)
					{
						data ??= new RefreshData(this, messageVM);

						// Rows that FindLineObject already matches are skipped, so calling this
						// again does not add duplicate items.
						if (data.FindLineObject(rowJsonStr) == null)
						{
							// When content is non-null, every new item is built from that same
							// content. The row then only decides whether an item is added.
							string json = content ?? rowJsonStr;
							data.CardItemList.Add(new TonnageItem(json, null, false, null, null, messageVM));
						}
					}

					if (data != null)
					{
						// Items are ordered by Index, so the card order does not depend on the
						// order the script returned them in.
						data.CardItemList.Sort((a, b) => a.Index.CompareTo(b.Index));

						IHashDataCreatable mailCardHashContent = new MailCard(data.CardItemList, GetCardMailInfo(messageVM));
						int? sectionCardId = messageVM.MailInfo!.SectionCardId;
						// The section card id must exist before .Value is read below; otherwise
						// ThrowIfFalse is reached with false.
						sectionCardId.HasValue.ThrowIfFalse();

						data.SectionId = this.GetSectionId(messageVM);
						data.CardId = sectionCardId!.Value;
						data.ContextId = MainWindow.Current().GetContext();
						data.RequestTime = DateTime.Now;
						// Pairs the content hash from TonnageContentManager with the card's own
						// hash. The cargo and TC paths use the same manager.
						data.HashData = new CardHashData(TonnageContentManager.GetContentHashData(mailCardHashContent), mailCardHashContent.GetHashData());
					}

					return RefreshContentCard(data);
				}).Unwrap();
		}

		/// <summary>
		/// Same flow as the tonnage method with CargoItem rows, except that an empty row list
		/// completes immediately without calling RefreshContentCard.
		/// </summary>
		internal Task CreateCargoCardFromContent(MessageBaseVM messageVM, string content)
		{
			RefreshData? data = null;

			return ExecJsScript3("getCargoRows", new { sectionId = this.GetSectionId(messageVM) })
				.ContinueWith(x =>
				{
					string rowsJsonStr = x.Result;
					List<string> rowJsonList = string.IsNullOrEmpty(rowsJsonStr) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(rowsJsonStr) ?? new List<string>();

					foreach (string rowJsonStr in rowJsonList)
					{
						data ??= new RefreshData(this, messageVM);

						if (data.FindLineObject(rowJsonStr) == null) 
						{
							string json = content ?? rowJsonStr;
							data.CardItemList.Add(new CargoItem(json, null, false, null, null, messageVM));
						}
					}


					// No rows means nothing to refresh, so a completed task is returned.
					if (data == null) return Task.CompletedTask;

					data.CardItemList.Sort((a, b) => a.Index.CompareTo(b.Index));

					IHashDataCreatable mailCardHashContent = new MailCard(data.CardItemList, GetCardMailInfo(messageVM));
					int? sectionCardId = messageVM.MailInfo!.SectionCardId;
					sectionCardId.HasValue.ThrowIfFalse();

					data.SectionId = this.GetSectionId(messageVM);
					data.CardId = sectionCardId!.Value;
					data.ContextId = MainWindow.Current().GetContext();
					data.RequestTime = DateTime.Now;
					data.HashData = new CardHashData(TonnageContentManager.GetContentHashData(mailCardHashContent), mailCardHashContent.GetHashData());

					return RefreshContentCard(data);
				}).Unwrap();
		}
		/// <summary>
		/// Same flow as the cargo method, using the page's TC rows and TcItem.
		/// </summary>
		internal Task CreateTcCardFromContent(MessageBaseVM messageVM, string content)
		{
			RefreshData? data = null;
			return ExecJsScript3("getTcRows", new { sectionId = this.GetSectionId(messageVM) })
				.ContinueWith(x =>
				{
					string rowsJsonStr = x.Result;
					List<string> rowJsonList = string.IsNullOrEmpty(rowsJsonStr) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(rowsJsonStr) ?? new List<string>();
					foreach (string rowJsonStr in rowJsonList)
					{
						data ??= new RefreshData(this, messageVM);
						if (data.FindLineObject(rowJsonStr) == null)
						{
							string json = content ?? rowJsonStr;
							data.CardItemList.Add(new TcItem(json, null, false, null, null, messageVM));
						}
					}


					if (data == null) return Task.CompletedTask;

					data.CardItemList.Sort((a, b) => a.Index.CompareTo(b.Index));

					IHashDataCreatable mailCardHashContent = new MailCard(data.CardItemList, GetCardMailInfo(messageVM));
					int? sectionCardId = messageVM.MailInfo!.SectionCardId;
					sectionCardId.HasValue.ThrowIfFalse();

					data.SectionId = this.GetSectionId(messageVM);
					data.CardId = sectionCardId!.Value;
					data.ContextId = MainWindow.Current().GetContext();
					data.RequestTime = DateTime.Now;
					data.HashData = new CardHashData(TonnageContentManager.GetContentHashData(mailCardHashContent), mailCardHashContent.GetHashData());

					return RefreshContentCard(data);
				}).Unwrap();
		}


		#endregion create Tonnage, Cargo, Tc Card

		#region card manager


		internal void ShowCardWindow(MessageBaseVM messageVM, int index)
		{
			// An index with no matching card item leaves cardItem null, and no window opens.
			var cardItem = this.GetCardMailInfo(messageVM).GetCardItemByIndex(index);

			if (cardItem != null)
			{
				CardWindow.Show(cardItem, this.GetSectionId(messageVM), this.FindParentWindow());
			}
		}
		
		/// <summary>
		/// With a focused index that resolves to an item, navigation uses CardType.MailCard and
		/// that item's TonnageCargoTcCardItemIndex. Otherwise it uses the parent
		/// MailMessageWindow's initial card type and no item index. The callback closes the current
		/// message window.
		/// </summary>
		internal void GoToCardManager(MessageBaseVM messageVM, int? focusedCardIndex = null)
		{
			var card = focusedCardIndex == null ? null : this.GetCardMailInfo(messageVM).GetCardItemByIndex(focusedCardIndex.Value);

			MainWindow.Current().Call().MenuNavigate.GoToCardManager(
				card != null ? CardType.MailCard : this.FindParentWindow().Cast<MailMessageWindow>().IfNotNull(x => x.InitData.CardType),
				card?.TonnageCargoTcCardItemIndex,
				this.FindParentWindow().Cast<MailMessageWindow>().IfNotNull(x => x.LoadingWindow, DefaultWindowSearchPolicy.ApplicationWindow),
				() =>
				{
					MailMessageWindow.Current().Call().MenuCommand.CloseMessageWindow();
				}
				);
		}
		#endregion card manager

		#region card


		/// <summary>
		/// Returns null when the message has no mail info or no section card id, without querying
		/// the request provider.
		/// </summary>
		private CardMailInfo? GetCardMailInfo(MessageBaseVM messageVM)
		{
			if (messageVM.MailInfo?.SectionCardId == null)
				return null;

			return MainWindow.Current().Call().Logic.RequestProvider.FindCardMailInfo(messageVM.MailInfo.SectionCardId.Value);

		}

		private void ThrowIfCannotCreateCard(MessageBaseVM messageVM)
		{
			if (!this.CanCreateCard(messageVM))
				throw new NotSupportedException(nameof(messageVM) + nameof(messageVM.MailInfo) + nameof(messageVM.MailInfo.SectionCardId));
		}

		#endregion card

		#region context-menu

		private async Task<ApiResult> GetMessageContext()
		{
			return await MainWindow.Current().Call().Logic.RequestProvider.AppCreateContext();
		}

		private MessageFromResponseObj BuildFromResponse(MessageBaseVM messageVM)
		{
			var fromResponseObj = new MessageFromResponseObj();

			// Name and Title both carry the sender's email, using an empty string when it is null.
			// Address receives the FromIsExternal value.
			fromResponseObj.Name = messageVM.SenderEmail ?? "";
			fromResponseObj.Title = messageVM.SenderEmail ?? "";
			fromResponseObj.Address = messageVM.FromIsExternal;

			return fromResponseObj;
		}

		private MessageCardResponseObj BuildCardResponse(MailCard card)
		{
			var cardResponseObj = new MessageCardResponseObj();

			cardResponseObj.Title = card.DefaultTitle;
			// Items of unrecognised types map to null entries, which stay in the list and keep
			// positions aligned with CardItemList.
			cardResponseObj.CardItemList = card.CardItemList.Select(x => this.BuildCardItemResponse(x)).ToList();

			return cardResponseObj;
		}

		/// <summary>
		/// Tests the item's runtime type and sets Type to "Tonnage", "Cargo" or "Tc". Tonnage
		/// carries vessel and lifting fields, cargo carries ports, and TC carries period, delivery
		/// and hire fields. Any other type returns null.
		/// </summary>
		private MessageCardItemResponseObj? BuildCardItemResponse(ICardItem cardItem)
		{
			if (cardItem is TonnageItem tonnage)
			{
				MessageCardItemResponseObj cardItemResponseObj = new MessageCardItemResponseObj();

				cardItemResponseObj.Type = "Tonnage";
				cardItemResponseObj.IndexOrder = tonnage.Index;
				cardItemResponseObj.Sname = tonnage.Sname;
				cardItemResponseObj.Vname = tonnage.Vname;
				cardItemResponseObj.TonnageType = tonnage.TonnageType;
				cardItemResponseObj.Liftings = tonnage.Liftings;
				cardItemResponseObj.FreightRaw = tonnage.FreightRaw;
				cardItemResponseObj.FreightUnit = tonnage.FreightUnit;

				return cardItemResponseObj;
			}


			if (cardItem is CargoItem cargo)
			{
				MessageCardItemResponseObj cardItemResponseObj = new MessageCardItemResponseObj();

				cardItemResponseObj.Type = "Cargo";
				cardItemResponseObj.ThreeLetter = cargo.ThreeLetterCode;
				cardItemResponseObj.AGpt = cargo.AgreementRaw;
				cardItemResponseObj.FreightRaw = cargo.FreightRaw;
				cardItemResponseObj.FreightUnit = cargo.FreightUnit;
				// Laycan text is built from the laycan's Title together with a date-only laycan
				// string from DateTimeFormatter.
				cardItemResponseObj.Laycan = cargo.Laycan.IfNotNull(x => x.Title, x => DateTimeFormatter.ToLaycanString(x, FormatOption.Date));
				cardItemResponseObj.Frght = cargo.ExecuteFreight;
				cardItemResponseObj.LoadPort = cargo.LoadPort;
				cardItemResponseObj.DischPort = cargo.DischPort;

				return cardItemResponseObj;
			}

			if (cardItem is TcItem tc)
			{
				MessageCardItemResponseObj cardItemResponseObj = new MessageCardItemResponseObj();

				cardItemResponseObj.Type = "Tc";
				cardItemResponseObj.ThreeLetter = tc.ThreeLetterCode;
				cardItemResponseObj.AGpt = tc.AgreementRaw;
				cardItemResponseObj.FreightRaw = tc.FreightRaw;
				cardItemResponseObj.FreightUnit = tc.FreightUnit;
				cardItemResponseObj.Laycan = tc.Laycan.IfNotNull(x => x.Title, x => DateTimeFormatter.ToLaycanString(x, FormatOption.Date));
				cardItemResponseObj.Frght = tc.ExecuteFreight;
				cardItemResponseObj.Period = tc.Period;
				cardItemResponseObj.Delivery = tc.Delivery;
				cardItemResponseObj.OnHire = tc.OnHire;
				cardItemResponseObj.OffHire = tc.OffHire;

				return cardItemResponseObj;
			}

			return null;
		}

		private MessageContentResponseObj BuildContentResponse(string sectionId, MessageBaseVM messageVM)
		{
			var contentResponseObj = new MessageContentResponseObj();

			contentResponseObj.SectionId = sectionId;
			// The Html is read through GeContentHtml for this message.
			contentResponseObj.Html = this.GeContentHtml(messageVM);

			return contentResponseObj;
		}

		#endregion context-menu


		#region content

		/// <summary>
		/// Stores data in CardSynchronization under the message's section id and returns that id,
		/// so callers can use the same key for script calls.
		/// </summary>
		private string RegisterSection(RefreshData data, MessageBaseVM messageVM)
		{
			string sectionId = GetSectionId(messageVM);
			CardSynchronization.AddRefreshData(sectionId, data);

			return sectionId;
		}

		private string GetSectionId(MessageBaseVM messageVM)
		{
			// URL-encoding keeps hash characters usable in the id. For example, a hash "ab+c"
			// gives "messageID_ab%2bc".
			return "messageID_" + HttpUtility.UrlEncode(messageVM.MD5HashValue);
		}

		#endregion content
	}
}
