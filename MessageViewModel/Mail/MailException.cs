using System;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>A mail job that failed with a message for the user.</summary>
    public class MailException : Exception
    {
        public MailException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
