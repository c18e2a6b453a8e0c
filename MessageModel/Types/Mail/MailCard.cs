namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// The cards attached to one mail.
    /// </summary>
    public class MailCard
    {
    }
}
