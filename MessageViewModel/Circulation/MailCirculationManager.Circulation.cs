using LanvaNo.Types.Circulation;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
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
    }
}
