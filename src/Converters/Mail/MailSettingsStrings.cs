/*
 * Fixed English status texts: four name a failing settings area, and one reports success.
 */
namespace LanvaNo.Converters.Mail
{
    /// <summary>
    /// Texts that describe a mail account's settings status.
    /// </summary>
    public static class MailSettingsStrings
    {
        public const string ServerAccess = "Server access error";
        public const string ReceiveServerSetting = "Incoming server settings error";
        public const string AccountSetting = "Account settings error";
        public const string SmtpSetting = "SMTP settings error";
        /// <summary>
        /// The only success text here; the others all end in "error".
        /// </summary>
        public const string AccountSettingCheck = "Account settings are valid";
    }
}
