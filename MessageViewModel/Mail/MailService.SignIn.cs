// Stand-in for the providers' sign-in services (Microsoft 365 / Exchange / Outlook through MSAL
// and Graph, Gmail through OAuth): these machines can't reach them, so every such sign-in is
// refused; IMAP accounts sign in to their own servers through MailService for real.
using LanvaNo.Types.Mail;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    public partial class MailService
    {
        /// <summary>Signs the address in at its provider and gives the access token; always refused here.</summary>
        public Task<string> SignInAsync(MailAccountType type, string email, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            throw new InvalidOperationException($"The {type} sign-in service can't be reached from this machine.");
        }
    }
}
