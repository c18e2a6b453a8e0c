using LanvaNo.Types.Circulation;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Bridge
{
    public partial class MailCirculationManager
    {
        /// <summary>
        /// The mail layer's send path: the member's mail goes out through the SMTP server of the
        /// account that the circulation is sent from (its From address), with the body as the
        /// compose window writes it (HTML) and the attachments read from their files.
        /// </summary>
        public static async Task SendThroughAccountAsync(CirculationMail mail)
        {
            var account = MailStore.Active.Accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, mail.From, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"No mail account sends from {mail.From}.");
            var message = new MimeMessage { Subject = mail.Subject ?? "" };
            message.From.Add(new MailboxAddress(account.DisplayName ?? "", account.EmailAddress));
            message.To.Add(MailboxAddress.Parse(mail.To));
            var body = new BodyBuilder { HtmlBody = mail.Body ?? "" };
            foreach (var path in mail.Attachments ?? Array.Empty<string>())
                await body.Attachments.AddAsync(path);
            message.Body = body.ToMessageBody();
            await MailService.Instance.SendAsync(account, message);
        }

        /// <summary>
        /// The mail layer's reading of replies: the mails in the INBOX of the account that the
        /// circulation was sent from whose sender is a member and which hold the circulation's subject.
        /// </summary>
        public static async Task<List<MailMessageHeader>> ReadRepliesThroughAccountAsync(Types.Circulation.Circulation circulation)
        {
            var account = MailStore.Active.Accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, circulation.From, StringComparison.OrdinalIgnoreCase));
            if (account == null)
                return new List<MailMessageHeader>();
            var (_, headers) = await MailService.Instance.GetMessagePageAsync(account, "INBOX", 0, int.MaxValue, circulation.Subject);
            return headers.Where(h => circulation.Members.Any(m => string.Equals(m.Email, h.From.Email, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(h => h.ReceivedDate).ToList();
        }
    }
}
