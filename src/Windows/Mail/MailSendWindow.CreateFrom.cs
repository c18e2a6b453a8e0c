/*
 * Factory methods open a mail compose window from different sources: contacts, a contact group,
 * cards, a circulation message, a reply, a forward, or circulation draft content. Each builds a
 * MailSendVM from the online account list and a starting account, awaits the initialization call
 * that matches its source, and only then constructs a MailSendWindow around the ready view model
 * with the given owner. IsSendDataChanged compares the window's stored initial data with the view
 * model's current send data.
 */
using Microsoft.Win32;
using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaNo.Types.Contacts;
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Card;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Mail;
using LanvaNo;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailSendWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MailSendWindow : BaseWindow
    {
        /// <summary>
        /// 判断邮件内容是否已修改
        /// </summary>
        private async Task<bool> IsSendDataChanged()
        {
            // With no initial snapshot there is nothing to compare against, so the draft is
            // reported as unchanged rather than as modified.
            if (initData == null)
            {
                return false;
            }
            MailSendData sendData = await viewModel.GetSendData();
            // The static object.Equals returns true for the same reference and otherwise calls
            // initData.Equals(sendData), so the result depends on how MailSendData defines
            // equality.
            return !Equals(initData, sendData);
        }
        /// <summary>
        /// 从联系人新建邮件
        /// </summary>
        public static async Task<MailSendWindow> CreateFromContact(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, int? parentFolderId, List<Contact> contacts, Window owner)
        {
            // Each creator awaits initialization before constructing the window, so the window
            // always receives a view model that is already filled in.
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, accountVM);
            await mailSendVM.NewInitData(parentFolderId, contacts);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 从联系人组新建邮件
        /// </summary>
        public static async Task<MailSendWindow> CreateFromContactGroup(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, int? parentFolderId, ContactGroup contactGroup, Window owner)
        {
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, accountVM);
            // The same NewInitData call as for single contacts, but given a ContactGroup, so the
            // view model handles the group.
            await mailSendVM.NewInitData(parentFolderId, contactGroup);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 从卡片新建邮件
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromCard(List<MailAccountVM> onlineAccountVMList, List<ICardItem> cardItems, Window owner)
        {
            // No starting account is passed here, unlike the contact and circulation creators,
            // which receive one from the caller.
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, null);
            await mailSendVM.NewInitData(cardItems);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 从审批邮件新建邮件
        /// </summary>
        public static async Task<MailSendWindow> CreateFromCirculationMessage(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, CirculationMessage message, int? parentFolderId, bool resending, Window owner)
        {
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, accountVM);
            // The resending flag is passed straight through to the view model's initialization.
            await mailSendVM.NewInitData(message, parentFolderId, resending);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 邮件回复
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromReply(List<MailAccountVM> onlineAccountVMList, MessageBaseVM messageVM, bool replyAll, Window owner)
        {
            // The sending account is not passed in. It is looked up from the online account list
            // using the message being answered.
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, GetOnlineAccountVM(onlineAccountVMList, messageVM));
            // replyAll is forwarded unchanged to Reply.
            await mailSendVM.Reply(messageVM, replyAll);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 邮件转发
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromForward(List<MailAccountVM> onlineAccountVMList, MailMessageVM messageVM, Window owner)
        {
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, GetOnlineAccountVM(onlineAccountVMList, messageVM));
            await mailSendVM.Forward(messageVM);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 转发x对象，暂只有病例
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromForwardMessageBase(List<MailAccountVM> onlineAccountVMList, MessageBaseVM messageVM, Window owner)
        {
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, GetOnlineAccountVM(onlineAccountVMList, messageVM));
            // Unlike NewCreateFromForward, this takes the broader MessageBaseVM and uses
            // ForwardMessageBase instead of Forward.
            await mailSendVM.ForwardMessageBase(messageVM);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 从待审批邮件内容中新建回复窗口
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromCirculationContentReply(List<MailAccountVM> onlineAccountVMList, CirculationDraftMessageVM circulationDraftMessageVM, bool replyAll, Window owner)
        {
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, GetOnlineAccountVM(onlineAccountVMList, circulationDraftMessageVM));
            // The draft is converted into a MailMessageBody first and then handed to the view
            // model together with the draft itself. Here the view model is created before the
            // conversion.
            MailMessageBody body = await Corresponds.ToMailMessageBody(circulationDraftMessageVM);

            await mailSendVM.CirculationContentReply(circulationDraftMessageVM, body);
            return new MailSendWindow(mailSendVM, owner);
        }
        /// <summary>
        /// 从待审批邮件内容中新建转发窗口
        /// </summary>
        public static async Task<MailSendWindow> NewCreateFromCirculationContentForward(List<MailAccountVM> onlineAccountVMList, CirculationDraftMessageVM circulationDraftMessageVM, Window owner)
        {
            // Only the forward variant passes true as the second argument to ToMailMessageBody. It
            // also converts the body before creating the view model. The two steps share no data
            // in this method.
            MailMessageBody body = await Corresponds.ToMailMessageBody(circulationDraftMessageVM, true);
            MailSendVM mailSendVM = new MailSendVM(onlineAccountVMList, GetOnlineAccountVM(onlineAccountVMList, circulationDraftMessageVM));
            await mailSendVM.CirculationContentForward(circulationDraftMessageVM, body);
            return new MailSendWindow(mailSendVM, owner);
        }
    }
}
