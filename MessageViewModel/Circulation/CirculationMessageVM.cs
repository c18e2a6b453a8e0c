using System;
using System.Collections.Generic;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Enums;
using LanvaNo.Types.Mail;
using MimeKit;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>
    /// The mail that a circulation sent to one member, with its result; or, with a reply, the
    /// member's reply to it (read from the mail server), which comes in.
    /// </summary>
    public partial class CirculationMessageVM : MessageBaseVM
    {
        public CirculationMessageVM(Types.Circulation.Circulation circulation, CirculationSendData sendData, MailMessageHeader reply = null)
        {
            Circulation = circulation;
            SendData = sendData;
            Reply = reply;
        }

        public Types.Circulation.Circulation Circulation { get; }

        public CirculationSendData SendData { get; }

        /// <summary>The member's reply as the mail server lists it; null for the mail sent to him.</summary>
        public MailMessageHeader Reply { get; }

        /// <summary>Names the mail among a project's mails: the round and member of a sent one, the server's id of a reply.</summary>
        public string MessageId => Reply == null ? $"circulation/{Circulation.Id}/{SendData.Round}/{To}" : $"circulation/{Circulation.Id}/reply/{Reply.Sid}";

        public string From => Reply?.From.Email ?? Circulation.From;

        public string To => Reply == null ? SendData.Email : Circulation.From;

        public string Subject => Reply?.Subject ?? Circulation.Subject;

        public string Body => Reply == null ? Circulation.Body : null;

        public DateTime SentAt => Reply?.ReceivedDate?.ToLocalTime() ?? SendData.SentAt;

        /// <summary>A circulation's mail goes out from the program to the member; his reply comes in.</summary>
        public MessageDirectionEnum Direction => Reply == null ? MessageDirectionEnum.Outbound : MessageDirectionEnum.Inbound;

        public string SenderMailAddress => From;

        /// <summary>The mail's recipients: the member alone, or for a reply the circulation's sender.</summary>
        public CirculationMailHeader MailHeader => new CirculationMailHeader(Reply == null ? new MailboxAddress(SendData.Name ?? "", SendData.Email) : new MailboxAddress("", Circulation.From));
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
