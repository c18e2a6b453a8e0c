/*
 * Serves requests from the mail browser page: opening project invites, rebuilding message content
 * when documents finish loading, and turning uploaded TC, cargo or tonnage text into a card that
 * the user edits in a modal dialog. The three upload methods share one sequence. They start the
 * card edit, parse the content into a new item, stamp it with the message time, load the editing
 * view model and show the dialog. If a result comes back, they refocus the message and post its
 * text to the page through a callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Card;

namespace LanvaNo.Controls.Mail {
	public partial class MailMessageBrowserControl : BlazorBrowserControl {
		async Task OpenProjectInvite(string url, string projectInviteUrl) {
			string url2 = Http.Combine(url, projectInviteUrl, "");
			await NetApp.Navigator.OpenUrl(url2);
		}

		/// <summary>
		/// The refresh is awaited before attachments and documents load together, so the loads see
		/// the refreshed message. A null result is returned when there is no current data or
		/// message, or when the data stops being current during the awaits, so a superseded refresh
		/// sends no content.
		/// </summary>
		async Task<ApiResult> OnDocumentsLoaded(string param) {
			var data = currentData;
			if (data == null) return ApiResult.Ok(null);
			var latestMessageVM = GetMessageVM(param);
			if (latestMessageVM == null) return ApiResult.Ok(null);
			await data.WaitAll(new Task[] {
				latestMessageVM.RefreshAsync(true)
			});
			await data.WaitAll(new Task[] {
				latestMessageVM.LoadAttachmentsAsync(),
				latestMessageVM.LoadDocumentsAsync()
			});
			if (!data.IsCurrent()) return ApiResult.Ok(null);
			var content = BuildMailContent(data, latestMessageVM);
			return ApiResult.Ok(new MessageResponseObj(
				this,
				content, latestMessageVM,
				isLatestMessage: true,
				detailMode: data.DetailMode()
				));
		}

		/// <summary>
		/// isLatestMessage is true only when both arguments are the same view model reference.
		/// </summary>
		MessageResponseObj NotifyDocumentsComplete(RefreshData refreshData, MessageBaseVM messageVM, MessageBaseVM latestMessageVM) {
			var content = BuildMailContent(refreshData, messageVM);
			var obj = new MessageResponseObj(
				this,
				content, messageVM, 
				isLatestMessage: (messageVM == latestMessageVM), 
				detailMode: refreshData.DetailMode()
				);
			return obj;
		}
		/// <summary>
		/// Unlike the documents path, this response never marks the message as the latest one.
		/// </summary>
		MessageResponseObj NotifyMessageMailShown(RefreshData data, MessageBaseVM messageVM) {
			var content = BuildMailContent(data, messageVM);
			var obj = new MessageResponseObj(
				this,
				content, messageVM, isLatestMessage: false,
				detailMode: data.DetailMode()
				);
			return obj;
		}

		async Task UploadTCFile(MessageBaseVM messageVM, string content) {
			BeginCardEdit(messageVM);
			var vmFactory = VMFactory.GetRelatedVM(messageVM);
			var tcItem = new TcItem();
			tcItem.EditParameter(content);
			// The card's creation time comes from the mail message, not from the moment of upload.
			tcItem.OriginalCreateTime = MessageCoreAppTime.GetMessageTime(messageVM.CurrentMessage);

			var tcVM = VMFactory.EditTcVM(vmFactory, tcItem, GetCardSource(messageVM), true);

			await tcVM.LoadData();

			var dialogResult = CardEditWindow.ShowDialog(tcVM.Editor, tcVM.Title, false, NetApp.Window(this));

			// A null result means the dialog was dismissed, so no focus change or callback
			// follows.
			if (dialogResult == null)
				return;

			FocusNotify(messageVM);
			// If the dialog returns something other than a TcItem, the page callback receives
			// null.
			this.SendMessage(JsFunctionNames.TcTransferCallback,
						(dialogResult.Result is TcItem) ?
							(dialogResult.Result as TcItem).ToTcText() : null);
		}

		/// <summary>
		/// 카고파일 업로드
		/// </summary>
		async Task UploadCargoFile(MessageBaseVM messageVM, string content) {
			// Follows the TC flow, but the callback text is the cargo log message built by
			// CargoDataHelper.
			BeginCardEdit(messageVM);
			var vmFactory = VMFactory.GetRelatedVM(messageVM);
			var cargoItem = new CargoItem();
			cargoItem.EditParameter(content);
			cargoItem.OriginalCreateTime = MessageCoreAppTime.GetMessageTime(messageVM.CurrentMessage);

			var cargoVM = VMFactory.EditCargoVM(vmFactory, cargoItem, GetCardSource(messageVM), true);


			await cargoVM.LoadData();



			var dialogResult = CardEditWindow.ShowDialog(cargoVM.Editor, cargoVM.Title, false, NetApp.Window(this));

			if (dialogResult == null)
				return;

			FocusNotify(messageVM);
			this.SendMessage(JsFunctionNames.CargoTransferCallback,
						(dialogResult.Result is CargoItem) ?
							CargoDataHelper.GetCargoLogMessage(dialogResult.Result as CargoItem) : null);
		}

		async Task UploadTonnageFile(MessageBaseVM messageVM, string content) {
			BeginCardEdit(messageVM);
			var vmFactory = VMFactory.GetRelatedVM(messageVM);
			var tonnageItem = new TonnageItem();
			tonnageItem.EditParameter(content);
			tonnageItem.OriginalCreateTime = MessageCoreAppTime.GetMessageTime(messageVM.CurrentMessage);

			var tonnageVM = VMFactory.EditTonnageVM(vmFactory, tonnageItem, GetCardSource(messageVM), true);


			await tonnageVM.LoadData();



			var dialogResult = CardEditWindow.ShowDialog(tonnageVM.Editor, tonnageVM.Title, true, NetApp.Window(this));

			if (dialogResult == null)
				return;

			FocusNotify(messageVM);
			this.SendMessage(JsFunctionNames.TonnageTransferCallback,
						(dialogResult.Result is TonnageItem) ?
							(dialogResult.Result as TonnageItem).ToTonnageText() : null);

			// Only when the dialog asks to send to the client does a second step run, and it needs
			// an open client connection, otherwise it throws.
			if (!dialogResult.SendToClient)
				return;

			if (!ClientSession.Current.Connection.IsOpen()) {
				throw new InvalidOperationException();
			}

			// The second window edits the dialog's returned item without a card source, passing
			// false where the first edit passed true.
			await NetApp.Navigator.ShowWindow(
				WindowOwner.Create(NetApp.Window(this), WindowStartupLocation.CenterOwner),
				VMFactory.EditTonnageVM(VMFactory.GetRelatedVM(messageVM),
					(TonnageItem)dialogResult.Result, null, false));
		}
	}

}
