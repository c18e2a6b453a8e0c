using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;

namespace LanvaNo.Business.Mail
{
    /// <summary>
    /// The IMAP connection test's way to the account's server: one command as typed, the
    /// server's reply (MailService.ExecuteImapCommand).
    /// </summary>
    public sealed class MailExtender : IDisposable
    {
        private readonly MailAccount account;

        public MailExtender(MailAccount account, MessageCore.User user)
        {
            this.account = account;
        }

        public string ExecuteImapCommand(string command) => MailService.Instance.ExecuteImapCommand(account, command);

        public void Dispose()
        {
        }
    }

    /// <summary>The signed-in user.</summary>
    public static class CurrentUser
    {
        public static MessageCore.User Instance => MessageCore.User.Current;
    }

    public static class ExceptionDescription
    {
        /// <summary>The exception's kind and message, for the user to read.</summary>
        public static string Describe(this Exception exception) => exception.GetType().Name + ": " + exception.Message;
    }
}
