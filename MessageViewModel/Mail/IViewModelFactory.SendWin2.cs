/*
 * Default interface methods that build a compose view model through CreateMailSendVM and then
 * await one setup step, as a reply, forward or message to a card contact. An implementation that
 * overrides CreateMailSendVM changes what all three return.
 */
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>The compose view models that the send window asks the factory for, on MailSendVM's one constructor.</summary>
    public partial interface IViewModelFactory
    {
        MailSendVM CreateMailSendVM(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM)
            => new MailSendVM(onlineAccountVMList, accountVM);

        async Task<MailSendVM> CreateMailSendVMAsReply(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, MessageBaseVM messageVM, bool replyAll)
        {
            var viewModel = CreateMailSendVM(onlineAccountVMList, accountVM);
            await viewModel.Reply(messageVM, replyAll);
            return viewModel;
        }

        async Task<MailSendVM> CreateMailSendVMAsReplyToCardContact(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, CardContactInfo contactInfo)
        {
            var viewModel = CreateMailSendVM(onlineAccountVMList, accountVM);
            // No source message: the compose starts from the card contact alone.
            await viewModel.InitializeAsync(null, contactInfo);
            return viewModel;
        }

        async Task<MailSendVM> CreateMailSendVMAsForward(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM, MessageBaseVM messageVM)
        {
            var viewModel = CreateMailSendVM(onlineAccountVMList, accountVM);
            await viewModel.Forward(messageVM);
            return viewModel;
        }
    }
}
