/*
 * Opens the mail windows for viewing, composing, replying, forwarding and circulating mail, and
 * finds history-online accounts, as extension methods on a calling window. The static view-model
 * properties fetch their instances from MessageWindowHelper, and most actions ask MailVM.TopWindow
 * for a prepared mail value before handing a window view model to WindowsFactory.ShowWindow. The
 * card-based overloads first resolve a MessageBaseVM through CheckAndGetMessageVM, then reuse the
 * same reply, forward and show paths. Opening a sent mail tries, in order, an already open editor
 * window, the local store, a remote fetch and finally a details request.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.RichEdit;
using Jaldevo.App.Models.MailList;
using Jaldevo.App.Windows;
using Jaldevo.Global;
using LanvaNo.App.Mail;
using LanvaNo.Bindings;
using LanvaNo.Converters.Mails;
using LanvaNo.Helper;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Circulation.WindowViewModels;
using LanvaNo.ViewModel.Label;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mail.Commands.MailCommands;
using LanvaNo.ViewModel.Mail.CompositeDataModel;
using LanvaNo.ViewModel.Portal;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail.WindowContent;
using LanvaNo.Windows.Mail.WindowContent.CirculationManagement;
using LanvaNo.Windows.Project;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    public static partial class MailWindowExtensions
    {
        /// <summary>
        /// Each property calls MessageWindowHelper on every access, and this class keeps no copy,
        /// so every use gets whatever instance the helper returns at that moment.
        /// </summary>
        static MailVM MailVM => MessageWindowHelper.GetMailVM();

        static LabelVM LabelVM => MessageWindowHelper.GetLabelVM();

        static ProjectVM ProjectVM => MessageWindowHelper.GetProjectVM();

        static CirculationVM CirculationVM => MessageWindowHelper.GetCirculationVM();

        /// <summary>
        /// 邮件消息查看
        /// </summary>
        public static async Task ShowMailMessage(this Window window, MessageBaseVM messageVM)
        {
            // The read flag is set and awaited before the view window opens, so the window appears
            // only after the status call has finished.
            await MailVM.TopWindow.SetReadStatus(messageVM, true, window);

            ShowMailViewWindow(window, messageVM);
        }

        /// <summary>
        /// 获取选中的历史无痕账户
        /// </summary>
        public static MailAccountVM GetSelectedOnlineAccount(this Window window, string accountSid = null)
        {
            // A given sid is matched only against history-online accounts. If no such account has
            // that sid, the code falls back to the current OnlineAccount, and only when that
            // account is itself history-online. For example, a non-matching sid with a normal
            // online account returns null.
            if (!string.IsNullOrEmpty(accountSid))
            {
                var retOnlineAccount = MailVM.AccountCollection.FirstOrDefault(i => i.IsHistoryOnline && i.Sid == accountSid);

                if (retOnlineAccount != null)
                    return retOnlineAccount;
            }

            if (MailVM.OnlineAccount?.IsHistoryOnline == true)
                return MailVM.OnlineAccount;

            return null;
        }

        /// <summary>
        /// 获取所有的历史无痕账户
        /// </summary>
        public static List<MailAccountVM> GetOnlineAccounts(this Window window)
        {
            // Two different exceptions are thrown instead of an empty list, so callers can tell
            // "not loaded yet" apart from "loaded but none exist".
            if (!MailHistoryOnlineAccounts.IsLoaded)
                throw new Exception("历史无痕账户未加载！");

            // The list is materialised here, so the emptiness check and the returned list see the
            // same snapshot of AccountCollection.
            var accounts = MailVM.AccountCollection.Where(i => i.IsHistoryOnline).ToList();

            if (!accounts.Any())
                throw new Exception("没有历史无痕账户！");

            return accounts;
        }

        /// <summary>
        /// 显示当前邮件窗口（不同邮件类型有不同的示）
        /// </summary>
        static void ShowMailViewWindow(Window window, MessageBaseVM messageVM)
        {
            // The placement of the new window is taken from the calling window, then attached to
            // the view-window model built for this message type.
            var ownerlessWindowPosition = window.ToOwnerlessWindowPosition();
            WindowsFactory.ShowWindow(messageVM.ToMailViewWindowVMWithPosition(ownerlessWindowPosition));
        }

        /// <summary>
        /// 删除消息
        /// </summary>
        public static async Task<bool> DeleteMail(this Window window, MessageBaseVM messageVM)
        {
            // The current registered mail is reactivated only when trashing succeeds. The result
            // is returned unchanged either way.
            var isSuccess = await MailVM.TopWindow.TrashMailMessage(messageVM);

            if (isSuccess == true)
            {
                window.ActiveCurrentRegisteredMail();
            }

            return isSuccess;
        }

        /// <summary>
        /// 发送邮件（文本内容、多个收件人用分号隔开）
        /// </summary>
        public static void SendMail(this Window window, string subject, string toEmailAddress, string htmlContent)
        {
            // The address string is split into separate recipients by SplitEmails, and the new
            // message is always composed from the default account.
            WindowsFactory.ShowWindow(new MailNewWindowVM(MailVM.DefaultAccount, subject, toEmailAddress.SplitEmails(), htmlContent, window));
        }

        /// <summary>
        /// 邮件回复
        /// </summary>
        public static async Task ReplyMail(this Window window, MessageBaseVM messageVM, bool replyAll)
        {
            var mailValue = await MailVM.TopWindow.GetReplyMailValue(messageVM);

            if (mailValue == null)
                return;

            // Reply-all is kept only when the original To list has more than one entry. For
            // example, with replyAll true and one recipient, it becomes false and a plain reply
            // opens.
            replyAll = replyAll && mailValue.MailWindowValue.To.Count > 1;

            // A null reply value returns early above, so this compose window opens only when
            // TopWindow produced a value.
            WindowsFactory.ShowWindow(new MailNewWindowVM(MailVM.DefaultAccount, mailValue.MailWindowValue, replyAll, window));
        }

        /// <summary>
        /// 邮件转发
        /// </summary>
        public static async Task ForwardMail(this Window window, MessageBaseVM messageVM)
        {
            var mailValue = await MailVM.TopWindow.GetForwardMailValue(messageVM);

            if (mailValue == null)
                return;

            WindowsFactory.ShowWindow(new MailNewWindowVM(MailVM.DefaultAccount, mailValue.MailWindowValue, window));
        }

        /// <summary>
        /// 流转邮件
        /// </summary>
        public static async Task<bool> CirculateMail(this Window window, MessageBaseVM messageVM)
        {
            // Returns false only when no circulation value could be built. Once the window is
            // shown it returns true; it does not wait for the circulation to finish.
            var mailValue = await MailVM.TopWindow.GetCirculateMailValue(messageVM);

            if (mailValue == null)
                return false;

            // The attachment and flow data from the same value are passed along, so the
            // circulation window starts from the mail's existing flows.
            var circulateMailWindowVM = new CirculateMailWindowVM(mailValue.MailWindowValue,
                mailValue.CirculationAttachment, mailValue.CirculationFlows);

            var ownerlessWindowPosition = window.ToOwnerlessWindowPosition();
            WindowsFactory.ShowWindow(circulateMailWindowVM.ToCirculateMailWindowVMWithPosition(ownerlessWindowPosition));

            return true;
        }

        /// <summary>
        /// 回复任务名片发件人
        /// </summary>
        public static async Task ReplyMailToCardContact(this Window window, CardMailInfo mailInfo,
              CardContactInfo contactInfo, PortalVM portalVM)
        {
            // The card's mail reference is resolved first. A reference that still cannot be found
            // after a refresh ends the call silently.
            var messageVM = await CheckAndGetMessageVM(mailInfo, portalVM);

            if (messageVM == null)
                return;

            var mailValue = await MailVM.TopWindow.GetReplyMailValue(messageVM);

            if (mailValue == null)
                return;

            // The reply's original recipients are dropped, so the draft is addressed only to the
            // card contact added below.
            mailValue.MailWindowValue.To.Clear();

            var cardToContact = new MailRecipientEntity()
            {
                Email = contactInfo.ContactEmail,
                Name = contactInfo.ContactName
            };

            mailValue.MailWindowValue.To.Add(cardToContact);

            WindowsFactory.ShowWindow(new MailNewWindowVM(MailVM.DefaultAccount, mailValue.MailWindowValue, window));
        }

        /// <summary>
        /// 判断当前的任务名片邮件引用是否正常，有可能已经被打入垃圾邮箱或者已经被删除了的话，如果有的话刷新
        /// </summary>
        static async Task<MessageBaseVM> CheckAndGetMessageVM(CardMailInfo mailInfo, PortalVM portalVM)
        {
            // The lookup key combines the portal token for the mail name, the uid and the account
            // type. On a miss, the card's related tasks are refreshed once and the lookup is
            // retried. A second miss leaves messageVM null, and every caller treats null as "do
            // nothing".
            var vmDicKey = MailWindowValue.GetKeyByMail(portalVM.GetTokenOf(mailInfo.MailName), mailInfo.MailUid, mailInfo.MailAccountType);

            if (!portalVM.ViewModelDic.TryGetValue(vmDicKey, out var messageVM))
            {
                await portalVM.TopWindow.RefreshMailRelatedTask(mailInfo.CardUid);
                portalVM.ViewModelDic.TryGetValue(vmDicKey, out messageVM);
            }

            return messageVM;
        }

        /// <summary>
        /// 回复任务名片邮件
        /// </summary>
        public static async Task ReplyCardMail(this Window window, CardMailInfo mailInfo, PortalVM portalVM)
        {
            var messageVM = await CheckAndGetMessageVM(mailInfo, portalVM);

            if (messageVM == null)
                return;

            // A card reply always replies only to the sender, because replyAll is passed as false.
            await ReplyMail(window, messageVM, false);
        }

        /// <summary>
        /// 转发任务名片邮件
        /// </summary>
        public static async Task ForwardCardMail(this Window window, CardMailInfo mailInfo, PortalVM portalVM)
        {
            var messageVM = await CheckAndGetMessageVM(mailInfo, portalVM);

            if (messageVM == null)
                return;

            await ForwardMail(window, messageVM);
        }

        /// <summary>
        /// 展示邮件窗口
        /// </summary>
        public static async Task ShowMailViewWindow(this Window window, CardMailInfo mailInfo, PortalVM portalVM)
        {
            var messageVM = await CheckAndGetMessageVM(mailInfo, portalVM);

            if (messageVM == null)
                return;

            ShowMailViewWindow(window, messageVM);
        }

        /// <summary>
        /// 打开已发送的邮件
        /// </summary>
        public static async Task ShowMailViewWindow(this Window window, CardMailItem sentMailItem, MailVM mailVM)
        {
            /*窗口是否打开*/
            var mailEditorWindow = mailVM.TopWindow.MailWindowVMPool.GetEditorWindowFromOpened(sentMailItem.Sid);
            // If an editor window for this sent item is already open, it is brought forward and
            // nothing is loaded again.
            if (mailEditorWindow != null)
            {
                mailEditorWindow.ActivateWindow();
                return;
            }

            /*从本地获取message*/
            var message = await mailVM.TopWindow.GetMessageFromLocal(sentMailItem.PortraitMailValue, sentMailItem.AccountType);
            // The local copy is preferred because it needs no network call.
            if (message != null)
            {
                ShowMailViewWindow(window, message);
                return;
            }

            /*从远程获取message*/
            message = await mailVM.TopWindow.GetMessageFromRemote(sentMailItem.PortraitMailValue, sentMailItem.AccountType);
            // The remote fetch is tried only after the local lookup returns null.
            if (message != null)
            {
                ShowMailViewWindow(window, message);
                return;
            }

            // The last fallback builds a details request from the owning account's domain, code
            // and device id, together with the mail uid.
            var mailAccVM = mailVM.MailAccounts.FirstOrDefault(m => m.Sid == sentMailItem.PortraitMailValue.MailName);
            var keyValue = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Account", mailAccVM.CorporateDomain),
                new KeyValuePair<string, string>("Uid", sentMailItem.PortraitMailValue.MailUid),
                new KeyValuePair<string, string>("Sn", mailAccVM.AICode),
                new KeyValuePair<string, string>("Gdid", mailAccVM.DeviceId)
            };
            var mailSystem = mailVM.TopWindow.CheckMailSystem(sentMailItem.AccountType);
            // A failure is either a null result or a non-empty error text. In both cases the
            // sent-box status is refreshed before the error text is thrown to the caller.
            var mailDetails = mailVM.TopWindow.RequestMailDetails(keyValue, mailSystem, out string e, null);
            if (mailDetails == null || !string.IsNullOrEmpty(e))
            {
                mailVM.TopWindow.SentBoxView.UpdateStatus();
                throw new Exception(e);
            }

            // The details object is serialized back to JSON because the conversion to a message
            // view model takes a string.
            var detailString = JsonConvert.SerializeObject(mailDetails);

            var messageVM = MessageConvert.ToMessageVM(sentMailItem.PortraitMailValue.MailName, mailSystem, detailString);
            // The new view model is registered in the window pool under the sent box's window key
            // before its window is shown.
            mailVM.TopWindow.MailWindowVMPool.AddEditorWindow(mailVM.TopWindow.SentBoxView.GetWindowKey(), messageVM);

            /*图片信息从缓存中获取*/
            var key = MailDetailModel.CreateKey(mailDetails);
            // Images held back during rich-text loading are looked up by a key derived from the
            // details. When found, they are attached to the message and then removed from the
            // cache, so each entry is used once.
            if (!string.IsNullOrEmpty(key) && mailVM.TopWindow.SentBoxView.NotLoadRichTextDic.TryGetValue(key, out ImageCompressionEventArgs args))
            {
                messageVM.Content.Images = args.NotLoadImageDic;
                messageVM.Attachments.ImagesAlone = args.NotLoadImageList;
                mailVM.TopWindow.SentBoxView.NotLoadRichTextDic.Remove(key);
            }

            ShowMailViewWindow(window, messageVM);
        }
    }
}
