using System;
using System.Collections.Generic;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Enums;
using MimeKit;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The mail that a circulation sent to one member, with its result.</summary>
    public partial class CirculationMessageVM : MessageBaseVM
    {
        public CirculationMessageVM(Types.Circulation.Circulation circulation, CirculationSendData sendData)
        {
            Circulation = circulation;
            SendData = sendData;
        }

        public Types.Circulation.Circulation Circulation { get; }

        public CirculationSendData SendData { get; }

        public string From => Circulation.From;

        public string To => SendData.Email;

        public string Subject => Circulation.Subject;

        public string Body => Circulation.Body;

        public DateTime SentAt => SendData.SentAt;

        /// <summary>A circulation's mail goes out from the program to the member.</summary>
        public MessageDirectionEnum Direction => MessageDirectionEnum.Outbound;

        public string SenderMailAddress => From;

        /// <summary>The mail's recipients: the member alone.</summary>
        public CirculationMailHeader MailHeader => new CirculationMailHeader(new MailboxAddress(SendData.Name ?? "", SendData.Email));
    }

    /// <summary>The recipients of a circulation's mail, as the member list reads them.</summary>
    public class CirculationMailHeader
    {
        public CirculationMailHeader(params MailboxAddress[] to)
        {
            To = new CirculationAddressList(to);
        }

        public CirculationAddressList To { get; }

        public CirculationAddressList Cc { get; } = new CirculationAddressList();
    }

    public class CirculationAddressList
    {
        public CirculationAddressList(params MailboxAddress[] addresses)
        {
            Addresses = addresses;
        }

        public IReadOnlyList<MailboxAddress> Addresses { get; }
    }
}
